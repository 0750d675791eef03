namespace IxviNo.Properties
{
    /// <summary>
    /// 强类型资源类：工具栏按钮图片。
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("IxviNo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap add => (global::System.Drawing.Bitmap)ResourceManager.GetObject("add");

        internal static global::System.Drawing.Bitmap update => (global::System.Drawing.Bitmap)ResourceManager.GetObject("update");

        internal static global::System.Drawing.Bitmap delete => (global::System.Drawing.Bitmap)ResourceManager.GetObject("delete");

        internal static global::System.Drawing.Bitmap repair => (global::System.Drawing.Bitmap)ResourceManager.GetObject("repair");
    }
}
