namespace DemoApp
{
    public static class App
    {
        /// <summary>
        /// 照片目录
        /// </summary>
        public static Java.IO.File _dir;
    }
}
