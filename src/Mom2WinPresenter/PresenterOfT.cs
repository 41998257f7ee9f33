/*
 * Base for presenters that holds a view of type T and a static model; each closed Presenter<T>
 * type builds its own model once, in its static constructor.
 */
using System.Windows;
using IMom2WinModel;
using Mom2WinModel;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Mom2WinPresenter
{
    public class Presenter<T>
    {
        protected static IModel Model { get; private set; }
        protected T View { get; private set; }

        static Presenter()
        {
            Model = new Mom2WinModel.Model();
        }

        public Presenter(T view)
        {
            View = view;
        }
    }
}
