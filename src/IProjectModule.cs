using Activatar;
namespace valleNia
{
    /// <summary>
    /// Interface of the base project module.
    /// </summary>

    public interface IProjectModule
    {
        /// <summary>
        /// Every project module exposes its project and its module type.
        /// </summary>
        IProjectDomainExt Proj { get; set; }
        lncModules ProjectModuleType { get; set; }
    }

}
