/*
 * Supported languages; declaration order gives each member its integer value, starting at zero.
 */
using IMom2WinModel;




/* Utility classes in Presenter */


namespace Mom2WinPresenter
{
    public enum Mom2WinLanguage
    {
        English,
        French,
        German,
        Russian,
        Spannish,
        Swedish
    };
}
