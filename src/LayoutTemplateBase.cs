using MapInfo.Types;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
    /// <summary>
    /// Keeps the host that MapInfo Pro hands to the add-in in Initialize, until Unload.
    /// </summary>
    public abstract class LayoutTemplateBase : ILayoutTemplate
    {
        /// <summary>
        /// The host application; null before Initialize and after Unload.
        /// </summary>
        protected IMapInfoPro MapInfoApplication { get; private set; }

        /// <summary>
        /// Holds the host application object for use after Initialize.
        /// </summary>
        public IMapBasicApplication CurrentInstance { get; set; }

        /// <summary>
        /// Called by MapInfo Pro when the add-in is loaded; keeps the host.
        /// </summary>
        /// <param name="app">The host application.</param>
        /// <param name="addInName">The add-in's name.</param>
        public virtual void Initialize(IMapInfoPro app, string addInName)
        {
            MapInfoApplication = app;
        }

        /// <summary>
        /// Called when MapInfo Pro is exiting or unloads the add-in; lets go of the host.
        /// </summary>
        public virtual void Unload()
        {
            MapInfoApplication = null;
        }
    }
}
