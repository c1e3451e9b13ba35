/*
 * Keeps cards in place on screen while this horizontal group re-lays its children, each child
 * holding a Card as its first child. SavePositions must run before the layout change and records
 * each card's global position by signed No. UpdatePositions then puts each child back at its saved
 * spot and animates it to its new place. GetCard looks a child up by card number.
 */
using System;
using System.Collections.Generic;
using velleza;
using velleza.geom;
using velleza.layout;
using velleza.tween;
using gin.table;

namespace gin.dialogs
{
	public class CardHGroup : HGroup
	{
		public Dictionary<int,Point2D> Positions = new Dictionary<int,Point2D>();
		public void SavePositions()
		{
			Positions.Clear();
			Sprite2D k = FirstChild;
			while (k != null)
			{
				if (k.FirstChild != null)
				{
					Card c = k.FirstChild as Card;
					if (c != null)
					{
						// Cards numbered -999 are never saved, so they snap to their new place
						// without animating.
						if (c.No != -999)
						{
							Positions[c.No] = LocalToGlobal(k.X, k.Y).clone();
						}
					}
				}
				k = k.Next;
			}
		}

		public void UpdatePositions(int except)
		{
			Sprite2D k = FirstChild;
			while (k != null)
			{
				if (k.FirstChild != null)
				{
					Card c = k.FirstChild as Card;
					if (c != null)
					{
						// Compares the absolute No, so except 5 skips cards numbered 5 and -5,
						// while the lookup below uses the signed No.
						if (Math.Abs(c.No) != except)
						{
							Point2D p = null;
							if (Positions.TryGetValue(c.No, out p))
							{
								Point2D p2 = GlobalToLocal(p.x, p.y).clone();
								float x = k.X;
								float y = k.Y;

								// Moves the child back to the old spot first so the 600 ms tween
								// starts there instead of jumping.
								k.X = p2.x;
								k.Y = p2.y;

								new Animation().Position().Key2(0, p2.x, p2.y).Key2(600, x, y, Ease.quadOut).End().AutoShow(false).Play(k);
							}
						}
					}
				}
				k = k.Next;
			}
		}

		public UISprite GetCard(int no)
		{
			Sprite2D k = FirstChild;
			while (k != null)
			{
				if (k.FirstChild != null)
				{
					Card c = k.FirstChild as Card;
					if (c != null)
					{
						// Ignores sign, so cards 3 and -3 both match no 3, and the first one found
						// is returned.
						if (Math.Abs(c.No)==no)
						{
							return k as UISprite;
						}
					}
				}
				k = k.Next;
			}

			return null;
		}
	}
}
