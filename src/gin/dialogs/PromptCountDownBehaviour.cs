/*
 * On each period, writes the seconds left on the table's turn timer into the parent label, clamped
 * at 0.
 */
using velleza;
using velleza.behaviour;
using gin.model;
using calrario.model;

namespace gin.dialogs
{
	public class PromptCountDownBehaviour : PeriodicBehaviour
	{

		readonly GinTableModel TableModel = GlobalModel.tableModel as GinTableModel;

		public PromptCountDownBehaviour()
		{
			callback = () =>
			{
				
				if (TableModel == null)
				{
					return;
				}

				// Example: 2500 ms left gives (2500 + 1000) / 1000 = 3 in integer division.
				var countdown = ((TableModel.currentTimerEndsAt - Platform.GetActualTimer()) + 1000) / 1000;
				countdown = countdown < 0 ? 0 : countdown;
				var label = parent as Label;
				if(label != null)
				label.Text = " " +  countdown.ToString();
			};
		}

		
	}
}
