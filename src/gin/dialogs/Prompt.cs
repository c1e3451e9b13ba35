/*
 * Shows a single prompt dialog whose Type binding holds a PromptMessage. Most messages close
 * themselves after two seconds through one shared static timer, while a your-turn message stays up
 * until Close is called.
 */
using velleza;
using velleza.binding;
using velleza.geom;
using velleza.layout;
using velleza.tween;

namespace gin.dialogs
{
	public class Prompt : Group2D, IBindingContext
	{

		public Binding Type = new Binding();
		public static Binding PlayerNick = new Binding();

		public Sprite2D Message;
		public UISprite Container;

		private static Timer DelayTimer = null;
		public override void Init()
		{
			base.Init();

		}
		public override void Dispose()
		{
			base.Dispose();
		}

		public static void Open(PromptMessage m,bool isMyTurn=false)
		{
			// A your-turn message during another player's turn only closes the prompt.
			if(!isMyTurn && m == PromptMessage.YourTurn)
            {
				Close();
				return;
            }
			// Any pending auto-close is cancelled, so it cannot close the new message early.
			if (DelayTimer != null)
			{
				DelayTimer.stop();
				DelayTimer = null;
			}
			Prompt prompt = Stage2D.I.GetChild <Prompt>();
			if (prompt == null)
			{
				prompt = Dialog.show<Prompt>("layout/prompt.xml");
			}
			else
			{
				// When the prompt is already showing, its message pulses in scale instead of the
				// dialog reopening.
				new Animation().AnimScale().Key2(0, 0, 0).Key2(200, 0.1f,0.1f).Key2(400, 0, 0).End()
				.Play(prompt.Message);
			}
			if (m != PromptMessage.YourTurn)
			{
				DelayTimer = Timer.delay(Close, 2000);
			}
			prompt.Type.Value = (int)m;
				
			
		}

		public static void Close()
		{
			if (DelayTimer != null)
			{
				DelayTimer.stop();
				DelayTimer = null;
			}
			Stage2D.I.Animation = "PromptClose";
			
		}
	}
}
