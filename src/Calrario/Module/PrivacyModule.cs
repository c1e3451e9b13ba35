/*
 * Backs the privacy screen. Each button opens an external link chosen by the static CompanyId.
 * AcceptAgreement sends acceptance to the server and raises OnAgreementSuccess only when the reply
 * reports success. For the company the methods compare against, only the support mail and privacy
 * policy links open; the other legal links return without opening anything.
 */
using System;
using velleza;
using velleza.binding;
using velleza.layout;
using calrario;
using calrario.model;
using calrario.net;
using Calrario.model;

namespace Calrario.Module
{
    public class PrivacyModule : UISprite, IBindingContext
    {
        public Action<Sprite2D> OnAgreementSuccess;

        public static Company CompanyId { get; set; }
        public Binding Content = new Binding(null);

        public void MailTo() {
            // The mail body holds URL-encoded blank lines followed by the player id and platform,
            // so the player id travels with the support request.
            Device.OpenUrl("mailto:support@"
                + (CompanyId == Company.WellevexGames?"studioone":"studiotwo") +".example" +
                "?body=%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0AMy%20Player%20Id=%20" +
                GlobalModel.myId.ToString() + "%0D%0APlatform:%20ANDROID", "android.intent.action.VIEW");
        }

        public void RedirectToPrivacyPolicy() {
            if (CompanyId == Company.WellevexGames) {
                // This company's policy link depends on whether the current locale is Turkish.
                Device.OpenUrl(Locale.Current == "tr" ? "http://studioone.example/privacy/" : "http://studioone.example/privacy/#en", "android.intent.action.VIEW");
            }
            else {
                Device.OpenUrl("http://studiotwo.example/privacy/#privacy", "android.intent.action.VIEW");
            }
        }

        public void RedirectToCalOPPA() {
            if (CompanyId == Company.WellevexGames) return;
            Device.OpenUrl("http://studiotwo.example/privacy/#ccpa", "android.intent.action.VIEW");
        }

        public void RedirectToGDPR() {
            if (CompanyId == Company.WellevexGames) return;
            Device.OpenUrl("http://studiotwo.example/privacy/#gdpr", "android.intent.action.VIEW");
        }

        public void RedirectToTermsOfService() {
            if (CompanyId == Company.WellevexGames) return;
            Device.OpenUrl("http://studiotwo.example/privacy/#terms", "android.intent.action.VIEW");
        }

        public async void AcceptAgreement() {
            AgreementModel response = await Api.AcceptAgreement<AgreementModel>();
            // A null reply or Success false does nothing, and no error event is raised.
            if (response != null && response.Success) {
                OnAgreementSuccess?.Invoke(this);
            }
        }
    }
}
