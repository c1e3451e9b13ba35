/*
 * Exposes user preference, notification and locale bindings, and opens the device's app settings
 * page.
 */
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class SettingsModule : UISprite, IBindingContext
    {
        #region Binding

        /// <summary>
        /// Static, so every SettingsModule instance shares the same preferences binding.
        /// </summary>
        public static Binding UserPreferences = new Binding(typeof(UserPreferences));
        public Binding IsNotificationActive = new Binding();
        public Binding Locale = new Binding(typeof(Locale));

        #endregion

        public void GoToNotifications()
        {
            Device.OpenAppSettings();
        }
    }
}
