namespace AutoRotateScreen.Localization
{
    /// <summary>
    /// The program's texts, from AutoRotateScreen.resx, looked up for the current UI culture.
    /// </summary>
    internal class AutoRotateScreen
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("AutoRotateScreen.Localization.AutoRotateScreen", typeof(AutoRotateScreen).Assembly);
                return resourceMan;
            }
        }
    }
}
