/*
 * Holds one chat message parsed from JSON, with the sender kept as a Dynamic whose "id" backs
 * SenderId. UtcDate feeds the DaysAgo and HourMin display strings.
 */
using velleza.util;
using velleza;

namespace calrario.model
{
    public class MessageModel : JsonModel
    {
		public const string ACTION_SEND = "nm";
		public const string ACTION_FETCH = "mb";
		public const string ACTION_UNREAD = "uc";
		public const string ACTION_LIST = "bd";
		public const string ACTION_DELETE = "dc";
		public string Date;
		public string UtcDate;
		public velleza.Dynamic Sender;
		public long SenderId
		{
			get
			{
				// Reads from Sender without a null check, unlike the setter, so it needs Sender to
				// be set first.
				return Sender.ToLong("id");
			}
			set
			{
				if (Sender == null)
				{
					Sender = new velleza.Dynamic();
				}
				Sender["id"] = value;
			}
		}
		public int Unread;
		public long MessageId;
		public string Text;
		public bool IsDateRow
		{
			get;
			set;
		}
		/// <summary>
		/// Uses none of this instance's state; the new message has only sender and text set, so its
		/// UtcDate is null and both time strings come back empty.
		/// </summary>
		public MessageModel GetNewSentMessage(string text)
		{
			MessageModel messageModel = new MessageModel();
			messageModel.Sender = new velleza.Dynamic { ["id"] = GlobalModel.myId };
			messageModel.Text = text;

			return messageModel;
		}
		public string DaysAgo
		{
			get
			{
				// A message without a UTC date shows an empty string instead of being formatted.
				if(UtcDate == null)
				{
					return "";
				}
				return Format.DaysAgo(UtcDate);
			}

		}
		public string HourMin
		{
			get
			{
				if (UtcDate == null)
				{
					return "";
				}
				return Format.HourMin(UtcDate);
			}
		}

        public override void Deserialize(object json)
        {
            if (json == null)
                return;
            base.Deserialize(json);
            Date = json.ToString("date");
            UtcDate = json.ToString("utcdate");
            Sender = json.ToDynamic("sender");
            Unread = json.ToInt("unread");
            MessageId = json.ToLong("mid");
            Text = json.ToString("text");
        }
    }
}
