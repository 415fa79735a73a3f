/*
 * Declares a mediator that dispatches a ProjMdtrActions value with an untyped parameter object,
 * returns an untyped result, and defaults callAll to false.
 */
namespace valleNia
{
    public interface IProjectMediator
    {
        object Exec(ProjMdtrActions actionId, object prms, bool callAll = false);
        void CloseProject();
    }

}
