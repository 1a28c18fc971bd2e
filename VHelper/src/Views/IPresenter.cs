/*
 * A window that shows the network map with a scale label (the main window, the OD matrix
 * window): the label can be cleared through it.
 */
namespace Views
{
    internal interface IPresenter
    {
        void ClearScale();
    }
}
