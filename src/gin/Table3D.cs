/*
 * Draws the 3D card table as a container with one object whose mesh is loaded from JSON once and
 * shared through a static field. To switches between three states, fades the stage's background
 * and shadow images, and calls MoveCamera. MoveCamera either sets the camera at once or adds a
 * private CameraBehaviour that eases from the current camera to the target. The first instance
 * becomes Singleton, and Skin and LobbyId swap the shared mesh's texture.
 */
using velleza;
using velleza.behaviour;
using velleza.tween;
using velleza.util;
using gin.model;
using System;
using Random = velleza.util.Random;

namespace gin
{
	public class Table3D : Container3D
	{
		private readonly GameObject Table;
		internal Table3DState _State;

		public static Table3D Singleton;
		static Mesh3D TableMesh;

		private int _LobbyId;
		
		public float ScaleAll
		{
			get
			{
				return Table.scaleX;
			}
			set
			{
				Table.scaleX = Table.scaleY = Table.scaleZ = value;
			}
		}

		public Table3D()
		{
			// Only the first instance constructed is kept as Singleton; later ones do not replace
			// it.
			if (Singleton == null)
			{
				Singleton = this;
			}

			Table = new GameObject();
			addGameObject(Table);

			// The mesh is loaded once and shared by every instance.
			if (TableMesh == null)
			{
				TableMesh = new Mesh3D();
				TableMesh.loadFromJson(Json.parse<Dynamic>(Asset.Load<string>("img/masax.json")));
			}
				

			Table.mesh = TableMesh;

			Table.scaleX = Table.scaleY = Table.scaleZ = 1.8f;

			Depth = 1;

			camera.x = 0;
			camera.y = 2f;
			camera.z = 10.0f;
			lookAtX = 0;
			lookAtY = 2.5f;
			lookAtZ = 0;
		}

		public string Skin
		{
			set
			{
				// Replaces the texture on the shared mesh's first part, so every instance changes,
				// and disposes the old texture. A texture that fails to load leaves the part with
				// no texture, not the old one.
				if (TableMesh != null && TableMesh.parts != null && TableMesh.parts.Count>0)
				{
					var material = TableMesh.parts[0].material;
					if (material.texture != null)
					{
						material.texture.dispose();
					}

					var tex = new AssetTexture();
					tex.load(value);
					material.texture = tex.Valid ? tex : null;
				}
			}
		}

		public int LobbyId
		{
			set
			{
				// The skin reloads only when the lobby changes; for example, 3 loads
				// "img/masa3.jpg". Because _LobbyId starts at 0, setting 0 first loads nothing.
				if (value != _LobbyId)
				{
					Skin = "img/masa" + value + ".jpg";
					_LobbyId = value;
				}
			}
		}

		public void MoveCamera(float x, float y, float z,
		                       float lx, float ly, float lz, float duration, bool animated, bool visible = true)
		{
			// Removes any running camera animation so a new move replaces an unfinished one
			// instead of both writing the camera.
			RemoveBehaviour<CameraBehaviour>();
			if (animated)
			{
				AddBehaviour(new CameraBehaviour(x, y, z, lx, ly, lz, duration, visible));
			}
			else
			{
				camera.x = x;
				camera.y = y;
				camera.z = z;
				lookAtX = lx;
				lookAtY = ly;
				lookAtZ = lz;
				// Visibility applies immediately here, but only at the end of an animated move.
				Visible = visible;
			}
		}

		private class CameraBehaviour : Behaviour
		{
			private bool Visibility;
			private float TargetX;
			private float TargetY;
			private float TargetZ;
			private float SourceX;
			private float SourceY;
			private float SourceZ;
			private float TargetLX;
			private float TargetLY;
			private float TargetLZ;
			private float SourceLX;
			private float SourceLY;
			private float SourceLZ;
			private float Duration;

			public CameraBehaviour(float tx, float ty, float tz,
			                       float tlx, float tly, float tlz, float duration, bool visible = true)
			{
				Visibility = visible;
				TargetX = tx;
				TargetY = ty;
				TargetZ = tz;
				TargetLX = tlx;
				TargetLY = tly;
				TargetLZ = tlz;
				Duration = duration;
			}

			public override void init()
			{
				base.init();

				// The start point is the camera at init time, so a move that replaces an
				// unfinished one begins where that move stopped.
				var table = parent as Container3D;
				SourceX = table.camera.x;
				SourceY = table.camera.y;
				SourceZ = table.camera.z;
				SourceLX = table.lookAtX;
				SourceLY = table.lookAtY;
				SourceLZ = table.lookAtZ;
			}

			public override bool update(float time)
			{
				var table = parent as Container3D;
				// At or past Duration, snaps exactly to the target, applies visibility and returns
				// false to end the behaviour.
				if (time >= Duration)
				{
					table.camera.x = TargetX;
					table.camera.y = TargetY;
					table.camera.z = TargetZ;
					table.lookAtX = TargetLX;
					table.lookAtY = TargetLY;
					table.lookAtZ = TargetLZ;
					parent.Visible = Visibility;
					return false;
				}

				// For example, Duration 750 and time 375 interpolate source to target by
				// sineOut(0.5).
				float t = Ease.sineOut(time / Duration);
				table.camera.x = SourceX + (TargetX - SourceX) * t;
				table.camera.y = SourceY + (TargetY - SourceY) * t;
				table.camera.z = SourceZ + (TargetZ - SourceZ) * t;
				table.lookAtX = SourceLX + (TargetLX - SourceLX) * t;
				table.lookAtY = SourceLY + (TargetLY - SourceLY) * t;
				table.lookAtZ = SourceLZ + (TargetLZ - SourceLZ) * t;
				return true;
			}
		}

		public Table3DState State
		{
			get
			{
				return _State;
			}
			set
			{
				To(value);
			}
		}

		public void To(Table3DState where, bool animated = true)
		{
			// Asking for the current state does nothing: no fades and no camera move.
			if (where == _State)
			{
				return;
			}
		
			_State = where;
			switch (where)
			{
				case Table3DState.Hidden:
					Stage2D.I.GetChildByName<Image>("Background").FadeOut(500, 0);
					Stage2D.I.GetChildByName<Image>("TableShadow").FadeOut(500, 0);

					// The hidden camera matches the constructor's values, and when animated the
					// table becomes invisible only as the move ends.
					MoveCamera(0f, 2f, 10f,
						0f, 2.5f, 0f, 750f, animated, false);

					break;
				case Table3DState.Playing:

					Stage2D.I.GetChildByName<Image>("Background").FadeIn(500);
					Stage2D.I.GetChildByName<Image>("TableShadow").FadeIn(500, 100);
					Visible = true;

					MoveCamera(0f, 5.00f, 6f,
					           0f, -0.1f, 0.0f, 400f, animated, true);


					// Playing puts the table at depth -1; the other states leave depth unchanged.
					Depth = -1;

					break;
				case Table3DState.Melding:
					Stage2D.I.GetChildByName<Image>("Background").FadeOut(500, 0);
					Stage2D.I.GetChildByName<Image>("TableShadow").FadeOut(500, 0);
					Visible = true;

					MoveCamera(0f, 6f, 0.1f,
					           0f, -0.2f, 0f, 750f, animated, true);

					break;
			}
		}
	}
}
