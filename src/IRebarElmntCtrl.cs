/*
 * Declares a control whose only member is a Save method taking a focusNode flag.
 */
namespace valleNia
{
    public interface IRebarElmntCtrl
    {
        void Save(bool focusNode);
    }

}
