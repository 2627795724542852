namespace DemoApp
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int first = 0x7f050000;
        }

        public partial class Layout
        {
            public const int activity_notify = 0x7f030000;
            public const int Layout1 = 0x7f030001;
        }
    }
}
