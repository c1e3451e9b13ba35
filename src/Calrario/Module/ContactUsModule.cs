/*
 * Sends a contact message with the given email and message text, and remembers the email in user
 * preferences.
 */
using System;
using System.Text.RegularExpressions;
using calrario.model;
using calrario.net;
using velleza;
using velleza.layout;
using velleza.binding;


namespace Calrario.Module
{
    public class ContactUsModule : Group2D, IBindingContext
    {
        Regex _validEmailRegex = new Regex("^[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?(?:\\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)*$", RegexOptions.IgnoreCase);
        public Binding Mail = new Binding();
        public Binding Message = new Binding("");
        public Action<Sprite2D> OnSuccess;
        public Action<Sprite2D> OnError;

        public void SendContactForm()
        {
            // Only null values are rejected, so the empty initial Message passes this check.
            if (Mail.Value?.ToString() != null && Message.Value?.ToString() != null)
            {
                // The request is not awaited, so OnSuccess fires right after the call is made, not
                // after the server replies.
                Api.Contact(GlobalModel.myId, Mail.Value.ToString(), Message.Value.ToString(), 3);
                UserPreferences.UserMail = Mail.Value.ToString();
                OnSuccess?.Invoke(this);
            }
            else
            {
                OnError?.Invoke(this);
            }
        }

        /// <summary>
        /// Separate check; SendContactForm does not call it.
        /// </summary>
        public bool IsValidEmail(string email)
        {
            return email != null && _validEmailRegex.IsMatch(email);
        }
    }
}
