/*
 * Full-screen sprite that tracks the one current scene, sizes itself to the design size or the
 * device screen, and fades back in after scenes were hidden. Goto swaps the static currentScene,
 * adds the new scene to the stage before removing the previous one, then schedules texture garbage
 * collection. When the scene is put on stage, SetInStage walks the whole tree so every sprite has
 * its content invalidated at once. DrawChildren uses the stage's HideSceneCount and a timer field
 * to skip drawing while hidden and then ramp Alpha back to 1.
 */
using System;

namespace Velleza {
	public class Scene2D : Sprite2D {
		public static Scene2D currentScene = null;

		public const string ACTION_SCENECHANGED = "Scene2DChanged";

		public static Type TransitionType = null;

		public bool FullScreen;
		public bool SafeScreen;

		float _width;
		float _height;
		internal bool _invalidationCalled;

		int AfterHideTimer = -1;

		/// <summary>
		/// Centers the scene on the design area at depth 0 and marks content invalid so the size is
		/// computed on first use.
		/// </summary>
		public Scene2D() {
			setFlags(Sprite2DFlags.IN_STAGE);

			X = Stage2D.I.designSize.x / 2.0f;
			Y = Stage2D.I.designSize.y / 2.0f;
			Depth = 0;

			MarkContentInvalid();
		}

        public virtual void InitCompleted()
        {

        }

		/// <summary>
		/// With FullScreen or SafeScreen the size is the screen rectangle mapped into the parent's
		/// space, and SafeScreen trims the left and right safe insets; e.g. screen width 1000 with
		/// insets 40 and 60 spans x 40 to 940 before conversion. This branch needs a non-null
		/// Parent.
		/// </summary>
		public override void InvalidateContent() {
			if (FullScreen || SafeScreen) {
				var screenWidth  = Device.screenWidth;
				var screenHeight = Device.screenHeight;

				var screenLeft   = SafeScreen ? Device.screenSafeLeft : 0;
				var screenRight  = SafeScreen ? screenWidth - Device.screenSafeRight : screenWidth;

				Point2D topLeft  = Parent.GlobalToLocal(screenLeft, 0);
				Point2D bottomRight  = Parent.GlobalToLocal(screenRight, screenHeight);

				float left = topLeft.x, top = topLeft.y;
				float right = bottomRight.x, bottom = bottomRight.y;

				_width = right - left;
				_height = bottom - top;
			} else {
				_width = Stage2D.I.designSize.x;
				_height = Stage2D.I.designSize.y;
			}

			setFlags(Sprite2DFlags.INVALIDATION_MASK);
		}

		public override float GetNaturalWidth() {
			return _width;
		}

		public override float GetNaturalHeight() {
			return _height;
		}

		public static void Goto(Scene2D scene, SceneTransition transition = null) {
			var previousScene = currentScene;

			currentScene = scene;

			// The new scene is added before the old one is removed, so both are on stage for a
			// moment; a null scene just clears the current one, and the current scene stays.
			if (currentScene != null) {
				Stage2D.I.AddChild(currentScene);
			}

			if (previousScene != null && previousScene != currentScene && previousScene.Parent != null) {
				previousScene.RemoveSelf();
			}
            
            // Collection is queued through InvokeLater, so it runs after the swap instead of
            // during it.
            Stage2D.I.InvokeLater(() => Texture2D.GarbageCollect());
		}

		public static Scene2D GotoByLayout(string path, SceneTransition transition = null){
			var scene = XmlLoader.loadFromAsset(path, null) as Scene2D;
			Goto(scene, transition);
			return scene;
		}

		public static T Goto<T>(string path, SceneTransition transition = null) where T : Scene2D {
			// Reuses the current scene only when its exact runtime type is T, so path is not
			// loaded again; a subclass of T does not match.
			if(currentScene != null && currentScene.GetType() == typeof(T)){
				return (currentScene as T);
			} else {
				return GotoByLayout(path, transition) as T;
			}
			
		}

		// Makes sure every sprite has its content invalidated on init
		private void InvalidateSpriteForInit(Sprite2D sprite) {
			sprite.InvalidateContentIfRequired();
			for (var child = sprite.FirstChild; child != null; child = child.Next) {
				InvalidateSpriteForInit(child);
			}
		}

		internal override void SetInStage(bool isRoot = false) {
			base.SetInStage(isRoot);
			InvalidateSpriteForInit(this);
		}

		public float SetAnimation(Sprite2D sprite, string[] names, bool queue = false){
			var delay = 0.0f;
			if(sprite is UISprite){				
				// Returns the longest duration among all UISprite descendants; the children of a
				// UISprite are not visited.
				delay = Mathf.Max((sprite as UISprite).PlayAnimation(names, queue), delay);
			}else{
				for(var child = sprite.FirstChild; child != null; child = child.Next){
					delay = Mathf.Max(SetAnimation(child, names, queue), delay);
				}			
			}
			return delay;
		}

        public string Animation{
            get {
                return "";
            }
            set {
                if(value != null ) SetAnimation(this, value.Split(","));

            }
        }
        public string QueueAnimation {
            get {
                return "";
            }
            set {
                if (value != null) SetAnimation(this, value.Split(","), true);
            }
        }

        public override void DrawChildren() {
			// While any scene is hidden the timer keeps restarting and children are not drawn;
			// afterwards Alpha rises linearly over 250 timer units, e.g. 100 in gives 0.4.
			if (Stage2D.I.HideSceneCount != 0) {
				AfterHideTimer = Platform.GetTimer();
			} else {
				if (AfterHideTimer != -1) {
					float afterHideTime = Platform.GetTimer() - AfterHideTimer;
					if (afterHideTime >= 250.0f) {
						Alpha = 1.0f;
						AfterHideTimer = -1;
					} else {
						Alpha = afterHideTime / 250.0f;
					}
				}
				base.DrawChildren();
				return;
			}
        }
	}
}
