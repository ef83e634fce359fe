/*
 * Draws a texture as a nine-slice grid, so the corner parts keep their size while the middle row
 * and column stretch to fill Width and Height. The grid string comes from Scale9Grid or, failing
 * that, from the texture's own scale9 value. With neither, drawing falls back to the plain Image
 * path.
 */
using System;
using System.Collections.Generic;

namespace Velleza
{
	public class Image9 : Image
	{

		private bool _partDirty = false;

		private float _myWidth;
		private float _myHeight;

		/// <summary>
		/// Once RebuildContent fills it from a texture, the value stays, so a later texture keeps
		/// the earlier grid unless a different Scale9Grid is set.
		/// </summary>
		private string _scale9Grid;

		public string Scale9Grid
		{
			set
			{
				if (value != _scale9Grid)
				{
					_scale9Grid = value;
					_partDirty = true;
					_myWidth = _myHeight = 0;
					MarkContentInvalid();
				}
			}
		}

		private static Dictionary<string, Vec2[]> _CachedScale9UV = new Dictionary<string, Vec2[]>();

		private Vec2[] GetUV()
		{

			string key = _scale9Grid;

			if (key == null)
				key = texture.scale9;

			if (key == null)
				return null;
			

			Vec2[] uv;

			if (!_CachedScale9UV.TryGetValue(key, out uv))
			{
				uv = new Vec2[16];
			}

			return uv;

		}

		Vec3[] VertexPos;
		Color[] VertexColor;
		Vec2[] VertexUV;

		public override void RebuildContent()
		{

			calculatedTexture = texture;

			if (texture != null)
			{
				if (_scale9Grid == null)
					_scale9Grid = texture.scale9;
			}

			if (texture == null || _scale9Grid == null)
			{
				base.RebuildContent();
				return;
			}

			Scale9Info info = texture.GetScale9(_scale9Grid);


			if (Canvas == null)
			{
				Canvas = Velleza.Canvas.Alloc();
			}

			Canvas.Clear();

			Rectangle2D grid = info.Grid;
			Texture2D[] parts = info.Parts;

			// Stretch sizes for the centre column and row: the size minus the left or top border
			// (grid.x or grid.y) and minus the part of the texture past the grid's far edge.
			// Example: Width 200, texture 100 wide, grid x 10 and width 80 gives 200 - (10 + 10) =
			// 180.
			int drawWidth = (int)(Width - (grid.x + Math.Max(0, texture.width - (grid.x + grid.width))));
			int drawHeight = (int)(Height - (grid.y + Math.Max(0, texture.height - (grid.y + grid.height))));

			float offsetX = 0;

			// Walks columns, then rows within each column. Parts in a column stack downward, and
			// the next column starts at the widest right edge reached. A missing part takes no
			// space.
			for (int x = 0; x < 3; x++)
			{

				float offsetY = 0;
				float newOffsetX = offsetX;

				for (int y = 0; y < 3; y++)
				{
					int index = y * 3 + x;
					Texture2D part = parts[index];

					if (part != null)
					{
						float w = (x == 1) ? drawWidth : part.drawWidth;
						float h = (y == 1) ? drawHeight : part.drawHeight;

						if (w > 0 && h > 0)
						{
							Canvas.DrawQuad(part, Color | 0xff000000, offsetX - part.drawX, offsetY - part.drawY, 0, w, h, (Graphics.TextureMode)renderFlags);
						}

						newOffsetX = Mathf.Max(newOffsetX, offsetX + w);
						offsetY += h;
					}
				}

				offsetX = newOffsetX;
			}
		}


	}
}
