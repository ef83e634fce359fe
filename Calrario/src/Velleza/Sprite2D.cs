using System;
using System.Collections.Generic;
using OpenTK;

namespace Velleza {
	/// <summary>
	/// Node of the display tree: a child list kept in drawing order (Depth, with StayOnTop sprites
	/// last), a transform, flags, behaviours and pointer events. Global coordinates are screen
	/// pixels; local ones start at the top-left of the sprite's content, before the pivot.
	/// </summary>
	public class Sprite2D {
		internal int _flags = Sprite2DFlags.VISIBLE;
		internal static int _globalFrameVersion;
		internal int _frameVersion = -1;
		internal Mat4x4 _LocalMatrix;
		internal float _worldAlpha = 1;

		public string Name;
		public string Tag;
		public bool Interactive = true;
		public bool InteractiveChildren = true;
		public Action<Sprite2D> OnInit;
		/// <summary>
		/// Raised on the pressed sprite and then on each of its ancestors, always with the pressed
		/// sprite as the argument. The release goes to the same chain, wherever the pointer is.
		/// </summary>
		public Action<Sprite2D> OnPointerDown;
		public Action<Sprite2D> OnPointerUp;

		public float X, Y, Z, AnimX, AnimY, AnimZ;
		/// <summary>Degrees.</summary>
		public float Rotation, RotationX, RotationY, AnimRotation, AnimRotationX, AnimRotationY;
		/// <summary>The Anim values are added on top: scale times (1 + AnimScale), alpha times (1 + AnimAlpha).</summary>
		public float ScaleX = 1, ScaleY = 1, ScaleZ = 1, AnimScaleX, AnimScaleY;
		public float Alpha = 1, AnimAlpha;
		public float PivotX, PivotY;

		public Sprite2D Parent { get; private set; }
		public Sprite2D FirstChild { get; private set; }
		internal Sprite2D LastChild { get; private set; }
		public Sprite2D Next { get; private set; }
		public Sprite2D Prev { get; private set; }
		public Behaviour FirstBehaviour { get; private set; }
		public bool IsDisposed { get; private set; }

		public float Scale {
			get { return ScaleX; }
			set { ScaleX = ScaleY = value; }
		}

		public float AnimScale {
			get { return AnimScaleX; }
			set { AnimScaleX = AnimScaleY = value; }
		}

		public bool Visible {
			get { return (_flags & Sprite2DFlags.VISIBLE) == Sprite2DFlags.VISIBLE; }
			set {
				if (value) setFlags(Sprite2DFlags.VISIBLE);
				else clearFlags(Sprite2DFlags.VISIBLE);
			}
		}

		int _depth;
		public int Depth {
			get { return _depth; }
			set {
				_depth = value;
				Parent?.BringToTop(this);
			}
		}

		bool _stayOnTop;
		public bool StayOnTop {
			get { return _stayOnTop; }
			set {
				_stayOnTop = value;
				Parent?.BringToTop(this);
			}
		}

		public void setFlags(int flags) {
			_flags |= flags;
		}

		public void clearFlags(int flags) {
			_flags &= ~flags;
		}

		public bool hasFlags(int flags) {
			return (_flags & flags) == flags;
		}

		/// <summary>Runs once the layout holding the sprite is built (XmlLoader), children first.</summary>
		public virtual void Init() {
		}

		/// <summary>
		/// Marks the branch as being under the stage; a sprite added to such a parent gets it.
		/// </summary>
		internal virtual void SetInStage(bool isRoot = false) {
			setFlags(Sprite2DFlags.IN_STAGE);
			for (var child = FirstChild; child != null; child = child.Next) {
				child.SetInStage();
			}
		}

		// Tree

		public void AddChild(Sprite2D child) {
			child.Parent?.RemoveChild(child, false);
			child.Parent = this;
			Insert(child);
			MarkContentInvalid();
			if (hasFlags(Sprite2DFlags.IN_STAGE)) child.SetInStage(true);
		}

		public void RemoveChild(Sprite2D child, bool dispose = true) {
			Unlink(child);
			child.Parent = null;
			MarkContentInvalid();
			if (dispose) child.Dispose();
		}

		public void RemoveSelf() {
			Parent?.RemoveChild(this);
		}

		/// <summary>
		/// Draws the child after its siblings of the same depth; it stays below deeper ones.
		/// </summary>
		public void BringToTop(Sprite2D child) {
			Unlink(child);
			Insert(child);
		}

		static bool DrawsAbove(Sprite2D a, Sprite2D b) {
			return a._stayOnTop != b._stayOnTop ? a._stayOnTop : a._depth > b._depth;
		}

		void Insert(Sprite2D child) {
			var after = LastChild;
			while (after != null && DrawsAbove(after, child)) after = after.Prev;
			child.Prev = after;
			child.Next = after == null ? FirstChild : after.Next;
			if (child.Next != null) child.Next.Prev = child; else LastChild = child;
			if (after != null) after.Next = child; else FirstChild = child;
		}

		void Unlink(Sprite2D child) {
			if (child.Prev != null) child.Prev.Next = child.Next; else FirstChild = child.Next;
			if (child.Next != null) child.Next.Prev = child.Prev; else LastChild = child.Prev;
			child.Prev = child.Next = null;
		}

		public virtual void Dispose() {
			IsDisposed = true;
			// A disposed sprite's own bindings stop taking what is dispatched to their tags.
			foreach (var field in GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)) {
				(field.GetValue(this) as Binding)?.Release();
			}
			while (FirstBehaviour != null) RemoveBehaviour(FirstBehaviour);
			for (var child = FirstChild; child != null; child = child.Next) {
				child.Dispose();
			}
		}

		public T GetChild<T>() where T : Sprite2D {
			for (var child = FirstChild; child != null; child = child.Next) {
				if (child is T found) return found;
			}
			return null;
		}

		public Sprite2D GetChildByName(string name) {
			for (var child = FirstChild; child != null; child = child.Next) {
				if (child.Name == name) return child;
			}
			return null;
		}

		/// <summary>
		/// Depth first, in drawing order; null when no descendant has the name.
		/// </summary>
		public Sprite2D GetChildByNameRecursive(string name) {
			return Find(s => s.Name == name);
		}

		public T GetChildByNameRecursive<T>(string name) where T : Sprite2D {
			return GetChildByNameRecursive(name) as T;
		}

		/// <summary>
		/// The first descendant whose name or tag is the given one.
		/// </summary>
		public Sprite2D GetChildByNameAndTagRecursive(string name) {
			return Find(s => s.Name == name || s.Tag == name);
		}

		public List<Sprite2D> GetChildByTagRecursive(string tag) {
			var list = new List<Sprite2D>();
			Find(s => {
				if (s.Tag == tag) list.Add(s);
				return false;
			});
			return list;
		}

		Sprite2D Find(Func<Sprite2D, bool> match) {
			for (var child = FirstChild; child != null; child = child.Next) {
				if (match(child)) return child;
				var found = child.Find(match);
				if (found != null) return found;
			}
			return null;
		}

		// Behaviours

		/// <summary>
		/// Appends the behaviour, starts its clock and runs its Init at once.
		/// </summary>
		public void AddBehaviour(Behaviour behaviour) {
			behaviour.Parent = this;
			behaviour.startTime = Platform.GetTimer();
			if (FirstBehaviour == null) {
				FirstBehaviour = behaviour;
			} else {
				var last = FirstBehaviour;
				while (last.Next != null) last = last.Next;
				last.Next = behaviour;
			}
			behaviour.Init();
		}

		/// <summary>
		/// Unlinks the behaviour and disposes it; its Parent is still set while Dispose runs.
		/// </summary>
		public void RemoveBehaviour(Behaviour behaviour) {
			if (FirstBehaviour == behaviour) {
				FirstBehaviour = behaviour.Next;
			} else {
				for (var b = FirstBehaviour; b != null; b = b.Next) {
					if (b.Next == behaviour) {
						b.Next = behaviour.Next;
						break;
					}
				}
			}
			behaviour.Next = null;
			behaviour.Dispose();
			behaviour.Parent = null;
		}

		/// <summary>
		/// Removes every behaviour of the type.
		/// </summary>
		public void RemoveBehaviour<T>() where T : Behaviour {
			for (Behaviour b = FirstBehaviour, next; b != null; b = next) {
				next = b.Next;
				if (b is T) RemoveBehaviour(b);
			}
		}

		public T GetBehaviour<T>() where T : Behaviour {
			for (var b = FirstBehaviour; b != null; b = b.Next) {
				if (b is T found) return found;
			}
			return null;
		}

		public bool HasBehaviour<T>() where T : Behaviour {
			return GetBehaviour<T>() != null;
		}

		/// <summary>
		/// Per frame: each behaviour gets the time since it started and is removed when it returns
		/// false, then the children are updated. A child may remove itself meanwhile.
		/// </summary>
		public virtual void UpdateBehaviours(float time, bool isParentVisible) {
			for (Behaviour b = FirstBehaviour, next; b != null; b = next) {
				next = b.Next;
				if (b.Parent == this && !b.Update(Platform.GetTimer() - b.startTime) && b.Parent == this) {
					RemoveBehaviour(b);
				}
			}
			for (Sprite2D child = FirstChild, next; child != null; child = next) {
				next = child.Next;
				child.UpdateBehaviours(time, isParentVisible && Visible);
			}
		}

		// Content

		public virtual float GetNaturalWidth() {
			return 0;
		}

		public virtual float GetNaturalHeight() {
			return 0;
		}

		public float Left {
			get { return X - PivotX * GetNaturalWidth(); }
			set { X = value + PivotX * GetNaturalWidth(); }
		}

		public float Top {
			get { return Y - PivotY * GetNaturalHeight(); }
			set { Y = value + PivotY * GetNaturalHeight(); }
		}

		public float Right {
			get { return Left + GetNaturalWidth(); }
			set { Left = value - GetNaturalWidth(); }
		}

		public float Bottom {
			get { return Top + GetNaturalHeight(); }
			set { Top = value - GetNaturalHeight(); }
		}

		/// <summary>
		/// Asks for InvalidateContent before the content is next used (at the latest in the stage's
		/// next Update).
		/// </summary>
		public virtual void MarkContentInvalid() {
			setFlags(CommonFlags.BitmapInvalid);
		}

		public virtual void InvalidateContent() {
		}

		/// <summary>
		/// Rebuilds a content marked invalid; when that changed the sprite's bounds, the parent's
		/// layout is marked invalid in turn.
		/// </summary>
		public void InvalidateContentIfRequired() {
			if (hasFlags(CommonFlags.BitmapInvalid)) {
				clearFlags(CommonFlags.BitmapInvalid);
				InvalidateContent();
			}
			if (hasFlags(Sprite2DFlags.INVALIDATION_MASK)) {
				clearFlags(Sprite2DFlags.INVALIDATION_MASK);
				Parent?.MarkContentInvalid();
			}
		}

		public virtual void DrawChildren() {
			for (var child = FirstChild; child != null; child = child.Next) {
				Stage2D.I.RenderSprite(child, false);
			}
		}

		// Transform

		/// <summary>
		/// Pivot, scale, rotations X, Y, Z, then position, in row-vector order (point * matrix).
		/// </summary>
		public Mat4x4 GetLocalMatrix4() {
			const float rad = MathF.PI / 180;
			_LocalMatrix.M = Matrix4.CreateTranslation(-PivotX * GetNaturalWidth(), -PivotY * GetNaturalHeight(), 0)
				* Matrix4.CreateScale(ScaleX * (1 + AnimScaleX), ScaleY * (1 + AnimScaleY), ScaleZ)
				* Matrix4.CreateRotationX((RotationX + AnimRotationX) * rad)
				* Matrix4.CreateRotationY((RotationY + AnimRotationY) * rad)
				* Matrix4.CreateRotationZ((Rotation + AnimRotation) * rad)
				* Matrix4.CreateTranslation(X + AnimX, Y + AnimY, Z + AnimZ);
			return _LocalMatrix;
		}

		/// <summary>
		/// Local to screen; a Group2D parent shifts its children back by its child offset (the
		/// scroll position of a Scroller).
		/// </summary>
		public virtual Mat4x4 GetWorldMatrix4() {
			var m = GetLocalMatrix4();
			if (Parent is Group2D group) {
				m.M *= Matrix4.CreateTranslation(-group.GetChildOffsetX(), -group.GetChildOffsetY(), 0);
			}
			return Parent == null ? m : m * Parent.GetWorldMatrix4();
		}

		public Point2D LocalToGlobal(float x, float y) {
			var m = GetWorldMatrix4().M;
			return new Point2D(x * m.M11 + y * m.M21 + m.M41, x * m.M12 + y * m.M22 + m.M42);
		}

		/// <summary>
		/// Screen pixels to local coordinates, through the plane of the sprite (z = 0).
		/// </summary>
		public Point2D GlobalToLocal(float x, float y) {
			var m = GetWorldMatrix4().M;
			float det = m.M11 * m.M22 - m.M12 * m.M21;
			x -= m.M41;
			y -= m.M42;
			return new Point2D((x * m.M22 - y * m.M21) / det, (y * m.M11 - x * m.M12) / det);
		}

		/// <summary>
		/// A point of this sprite's space in the target's space.
		/// </summary>
		public Point2D ToCoordinateSystem(Sprite2D target, float x, float y) {
			var global = LocalToGlobal(x, y);
			return target.GlobalToLocal(global.x, global.y);
		}

		public Point2D LocalPointerPos {
			get { return GlobalToLocal(Input.pointerX, Input.pointerY); }
		}

		/// <summary>
		/// The topmost visible sprite under the screen point that takes pointer input, searching
		/// children from the last drawn.
		/// </summary>
		internal Sprite2D HitTest(float x, float y) {
			if (!Visible) return null;
			if (InteractiveChildren) {
				for (var child = LastChild; child != null; child = child.Prev) {
					var hit = child.HitTest(x, y);
					if (hit != null) return hit;
				}
			}
			if (!Interactive) return null;
			var p = GlobalToLocal(x, y);
			return p.x >= 0 && p.y >= 0 && p.x < GetNaturalWidth() && p.y < GetNaturalHeight() ? this : null;
		}
	}
}
