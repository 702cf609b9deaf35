namespace Rennora.TASKMobile.DbUpgrade.Properties
{
    /// <summary>
    /// Strongly typed access to the program's localized strings.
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
                    resourceMan = new global::System.Resources.ResourceManager("Rennora.TASKMobile.DbUpgrade.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string DatabaseConfigPrompt
        {
            get { return ResourceManager.GetString("DatabaseConfigPrompt", Culture); }
        }

        internal static string ConfirmCorrectTable
        {
            get { return ResourceManager.GetString("ConfirmCorrectTable", Culture); }
        }

        internal static string ConfirmCorrectTableCaption
        {
            get { return ResourceManager.GetString("ConfirmCorrectTableCaption", Culture); }
        }

        internal static string ConfirmCorrectVersion
        {
            get { return ResourceManager.GetString("ConfirmCorrectVersion", Culture); }
        }

        internal static string ConfirmCorrectVersionCaption
        {
            get { return ResourceManager.GetString("ConfirmCorrectVersionCaption", Culture); }
        }
    }
}
