namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
    using MapInfo.Types;

    /// <summary>
    /// Add-In interface
    /// </summary>
    public interface ILayoutTemplate
    {
        /// <summary>
        /// Holds the host application object for use after Initialize.
        /// </summary>
        IMapBasicApplication CurrentInstance { get; set; }

        /// <summary>
        /// called by Pro when the Add-In is loaded, Map Info Pro Application object is passed as parameter
        /// </summary>
        /// <param name="app"></param>
        /// <param name="addInName"></param>
         void Initialize(IMapInfoPro app, string addInName);

        /// <summary>
        /// called when Pro is exiting.
        /// </summary>
        void Unload();
    }
}
