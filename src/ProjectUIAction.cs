/*
 * Lists five project user-interface actions, numbered 0 through 4 by declaration order.
 */
namespace valleNia
{
    public enum ProjectUIAction
    {
        puiaExportProjectAction,
        puiaEditProjectDataAction,
        puiaEditProjectCategoriesAction,
        puiaEditProjectParametersAction,
        puiaEditWBSAction
    }
}
