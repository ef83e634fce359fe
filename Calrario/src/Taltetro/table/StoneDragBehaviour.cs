/*
 * Drags the layer's DraggingStones with the pointer and can turn a single drag into a group drag.
 * Each Update moves every dragged stone by the pointer delta, divided by the stage scale factor.
 * The group test runs once, on the first Update with time above 250. If the pointer is then within
 * 12 of where it was first seen, the unbroken run of stones around the held stone in its row joins
 * the drag and is laid out side by side. Otherwise, group selection is dropped for this drag.
 */
using System;

namespace Taltetro.Table
{
    public class StoneDragBehaviour : Velleza.Behaviour
    {
        private Velleza.Animation _anim = new Velleza.Animation()
            .AnimScale()
            .Key2(0, 0.2f, 0.2f)
            .Key1(600, 0, Velleza.Ease.elasticOut)
            .End();
        private bool _isMulti;
        private float _startX;
        private float _startY;
        private float _firstStartX;
        private float _firstStartY;
        private StoneLayer _layer;
        private Stone[] _stones;
        private bool _canMultiSelect;
        
        public override void Init()
        {
            base.Init();
            _canMultiSelect = true;
            _startX = Velleza.Stage2D.I.pointerX;
            _startY = Velleza.Stage2D.I.pointerY;
            _layer = Parent as StoneLayer;
            Refresh();
        }

        public void Refresh()
        {
            // Slots indexed by each stone's Anim, captured at Init and used by the group search
            // until Refresh is called again.
            _stones = _layer.CollectAnimatedHand();
        }

        public override bool Update(float time)
        {
            if (_layer.DraggingStones.Count == 0)
            {
                return false;
            }

            float x = Velleza.Stage2D.I.pointerX;
            float y = Velleza.Stage2D.I.pointerY;
            Stone current = _layer.DraggingStones[0];

            _layer.BringToTop(current);

            current.Dragging = true;

            // Captured on the first Update, while both are still zero, as the reference point for
            // the hold test.
            if (_firstStartX == 0 || _firstStartY == 0)
            {
                _firstStartX = x;
                _firstStartY = y;
            }

            if ((x != _startX || y != _startY))
            {
                MoveStone(x, y);
            }

            if (_canMultiSelect && !_isMulti && time > 250)
            {
                int firstIndex = 0;
                if (Math.Abs(x - _firstStartX) < 12f &&
                    Math.Abs(y - _firstStartY) < 12f)
                {
                    int rowNo = current.Anim / StoneLayer.StonesPerRow;

                    // Walks left from the held stone to the empty slot before its run, or to the
                    // row start, then walks right collecting stones until the next empty slot. An
                    // empty slot at the held stone's own Anim means no run is collected.
                    for (int i = current.Anim; i >= StoneLayer.StonesPerRow * rowNo; i--)
                    {
                        if (i == current.Anim && _stones[i] == null)
                        {
                            break;
                        }

                        if (_stones[i] == null || i == StoneLayer.StonesPerRow * rowNo)
                        {
                            for (int j = i; j < StoneLayer.StonesPerRow * (rowNo + 1); j++)
                            {
                                Stone s = _stones[j];
                                if (j == i && s == null)
                                {
                                    continue;
                                }

                                if (s == null)
                                {
                                    break;
                                }

                                // The held stone is moved from the front of the list to its place
                                // in the run, and firstIndex records that place. Example: holding
                                // c in the run a, b, c, d, the list becomes [c, a, b], so
                                // firstIndex is 2, and ends as [a, b, c, d].
                                if (current == s)
                                {
                                    firstIndex = _layer.DraggingStones.Count - 1;
                                    _layer.DraggingStones.Remove(current);
                                }

                                AddToDraggingStones(s);
                            }

                            break;
                        }
                    }

                    _canMultiSelect = false;

                    // A run of one stone is not a group, so the drag continues as a single stone.
                    if (!_isMulti)
                    {
                        return true;
                    }

                    for (int i = 0; i < _layer.DraggingStones.Count; i++)
                    {
                        Stone s = _layer.DraggingStones[i];
                        s.Y = current.Y;
                        // Stones line up on the held stone's Y, spaced one stone width plus the
                        // gap apart and positioned relative to the held stone, which keeps its
                        // place.
                        s.X = _layer.DraggingStones[firstIndex].X + (i - firstIndex) * (Stone.WIDTH + StoneLayer.StonesGap);
                        _anim.Play(s);
                    }
                }
                else
                {
                    _canMultiSelect = false;
                }
            }

            return true;
        }

        private void AddToDraggingStones(Stone current)
        {
            current.Dragging = true;
            _layer.DraggingStones.Add(current);
            _layer.BringToTop(current);
            
            if (_layer.DraggingStones.Count > 1)
            {
                _isMulti = true;
            }
        }

        private void MoveStone(float x, float y)
        {
            // Only the movement since the last frame is applied, because the start point then
            // advances to the current pointer.
            float dx = (x - _startX) / Velleza.Stage2D.I.scaleFactor;
            float dy = (y - _startY) / Velleza.Stage2D.I.scaleFactor;

            for (int i = 0; i < _layer.DraggingStones.Count; i++)
            {
                Stone s = _layer.DraggingStones[i];
                s.X += dx;
                s.Y += dy;
                s.MoveTo(s.X, s.Y);
            }
            
            _startX = x;
            _startY = y;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
