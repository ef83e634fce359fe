/*
 * Runs each frame while stones are dragged over a StoneLayer and opens room for them in the
 * layer's two rows of slots by shifting neighbouring stones one slot sideways. Update re-collects
 * the hands and lets ResetPosition send back shifted stones outside the hovered row. When the
 * dragged group overlaps an occupied slot, Update also calls OpenPlaceOnIstaka, which moves stones
 * toward the nearer free side. The fields keep the shift direction and a first-shift delay across
 * frames, and they are cleared when the drag ends.
 */
using System;
using Velleza;

namespace Taltetro.Table
{
    public class IstakaBehaviour : Behaviour
    {
        private bool _isConflictedEver;
        private bool _firstMove = true;
        private bool _isWaiting;
        private Stone[] _stones;
        private Stone[] _orderedStones;
        private StoneLayer _layer;

        private int direction; //0:none,1:forward,2:backward
        private float _lastTime;

        public override void Init()
        {
            base.Init();
            _layer = Parent as StoneLayer;
        }

        /// <summary>
        /// Reports whether the dragged group, placed by its first stone, overlaps an occupied
        /// ordered slot this frame, and records that row. Once any overlap has happened in this
        /// drag, every stone outside that row whose slot differs from its Anim is sent back, and
        /// the direction and delay state restart. With no overlap this frame, rowNo stays -1, so
        /// displaced stones in both rows go back.
        /// </summary>
        private bool ResetPosition()
        {
            int rowNo = -1;

            Stone current = _layer.DraggingStones[0];
            int target = _layer.XYToTarget(current.X + 54f, current.Y + 74f, 1);

            //find index
            for (int i = 0; i < _orderedStones.Length; i++)
            {
                for (int j = 0; j < _layer.DraggingStones.Count; j++)
                {
                    int x = target + j;
                    if (_orderedStones[i] != null && i == x)
                    {
                        _isConflictedEver = true;
                        rowNo = x / StoneLayer.StonesPerRow;
                        break;
                    }
                }

                if (rowNo != -1)
                {
                    break;
                }
            }

            if (!_isConflictedEver)
            {
                return false;
            }

            for (int i = 0; i < _orderedStones.Length; i++)
            {
                Stone s = _orderedStones[i];
                if (s != null && rowNo != i / StoneLayer.StonesPerRow && i != s.Anim)
                {
                    direction = 0;
                    _isWaiting = false;
                    _firstMove = true;
                    s.ResetPosition();
                }
            }

            return rowNo != -1;
        }

        public override bool Update(float time)
        {
            // No drag is in progress, so the per-drag flags are cleared and the next drag starts
            // with the first-shift delay again.
            if (_layer.DraggingStones.Count == 0)
            {
                _isConflictedEver = false;
                _firstMove = true;
                _isWaiting = false;
                return true;
            }

            _stones = _layer.CollectAnimatedHand(_stones);
            _orderedStones = _layer.CollectOrderedHand(_orderedStones);
            
            if (ResetPosition())
            {
                OpenPlaceOnIstaka();
            }

            return true;
        }

        public void OpenPlaceOnIstaka(bool forced = false)
        {
            // A forced call only completes a pending delayed shift; without one it does nothing.
            if (forced && !_isWaiting)
            {
                return;
            }

            bool isMoved = false;
            
            if (forced)
            {
                _stones = _layer.CollectAnimatedHand(_stones);
            }
            
            for (int i = 0; i < _layer.DraggingStones.Count; i++)
            {
                Stone current = _layer.DraggingStones[i];
                int target = _layer.XYToTarget(current.X + 54f, current.Y + 74f, _layer.DraggingStones.Count);

                // A target outside both rows, or a row with fewer free slots than dragged stones,
                // ends the whole pass, including for the remaining dragged stones.
                if (target < 0 || target >= StoneLayer.StonesPerRow * 2)
                {
                    return;
                }

                int rowIndex = target / StoneLayer.StonesPerRow;

                int count = 0;
                for (int j = rowIndex * StoneLayer.StonesPerRow; j < StoneLayer.StonesPerRow * (rowIndex + 1); j++)
                {
                    if (_stones[j] == null)
                    {
                        count++;
                    }
                }

                if (count < _layer.DraggingStones.Count)
                {
                    return;
                }

                if (_stones[target] != null)
                {
                    int now = Platform.GetTimer();

                    // The clock starts the first time the target is found occupied. An unforced
                    // first shift then waits until 250 has passed on Platform.GetTimer, and
                    // _isWaiting keeps the start time across frames.
                    if (!_isWaiting)
                    {
                        _lastTime = now;
                    }

                    if (!forced && _firstMove && now - _lastTime < 250)
                    {
                        _isWaiting = true;
                        return;
                    }
                    
                    int freeCount = 0;
                    int upperDistance = 0;
                    int upperClosest = 999;
                    int upperClosestIndex = -1;

                    // Scans up the row for free slots. upperClosestIndex is the nearest one. The
                    // scan stops once the whole group fits, or at the first free slot when moving
                    // forward, and sets upperClosest to that distance. Without a stop,
                    // upperClosest stays 999 and upperDistance holds the farthest free slot seen.
                    for (int j = target; j < StoneLayer.StonesPerRow * (rowIndex + 1); j++)
                    {
                        if (_stones[j] == null)
                        {
                            freeCount++;

                            if (upperClosestIndex == -1)
                            {
                                upperClosestIndex = j;
                            }

                            upperDistance = Math.Abs(j - target);

                            if (freeCount >= _layer.DraggingStones.Count || direction == 1)
                            {
                                upperClosest = Math.Abs(j - target);
                                break;
                            }
                        }
                    }

                    int lowerFreeCount = 0;
                    int lowerDistance = 0;
                    int lowerClosest = 999;
                    int lowerClosestIndex = -1;

                    // Mirror of the upward scan, walking down to the start of the row.
                    for (int j = target; j >= StoneLayer.StonesPerRow * rowIndex; j--)
                    {
                        if (_stones[j] == null)
                        {
                            lowerFreeCount++;

                            if (lowerClosestIndex == -1)
                            {
                                lowerClosestIndex = j;
                            }

                            lowerDistance = Math.Abs(j - target);

                            if (lowerFreeCount >= _layer.DraggingStones.Count || direction == 2)
                            {
                                lowerClosest = Math.Abs(j - target);
                                break;
                            }
                        }
                    }

                    // Neither side alone has room for the group, so the two sides are compared by
                    // the farthest free slot each reached.
                    if (upperClosest == 999 && lowerClosest == 999)
                    {
                        upperClosest = upperDistance;
                        lowerClosest = lowerDistance;
                    }
                    
                    // A single stone's first shift prefers the upper side whenever both sides have
                    // room. Example: slots t and t+1 hold stones, and t-1 and t+2 are free. Upper
                    // distance is 2 and lower is 1, but lower is dropped here, so the stones at t
                    // and t+1 get Anim t+1 and t+2.
                    if (upperClosest != 999 && lowerClosest != 999 && _layer.DraggingStones.Count == 1 && _firstMove)
                    {
                        lowerClosest = 999;
                    }

                    // Upper wins when it is strictly closer, or on a tie unless the shift is
                    // already running backward. The stones from the target up to the slot before
                    // the free one then each move one slot up through Anim.
                    if (upperClosest < lowerClosest ||
                        upperClosest == lowerClosest && upperClosest != 999 && direction != 2)
                    {
                        direction = 1;
                        for (int j = target; j < StoneLayer.StonesPerRow * (rowIndex + 1); j++)
                        {
                            if (j == upperClosestIndex)
                            {
                                for (int k = target; k < j; k++)
                                {
                                    Stone s = _stones[k];
                                    if (s != null)
                                    {
                                        s.Anim = k + 1;
                                        s.MoveToAnim();
                                        isMoved = true;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise, the stones from the target down to the slot after the free
                        // one each move one slot down.
                        direction = 2;
                        for (int j = target; j >= StoneLayer.StonesPerRow * rowIndex; j--)
                        {
                            if (j == lowerClosestIndex)
                            {
                                for (int k = target; k > j; k--)
                                {
                                    Stone s = _stones[k];
                                    if (s != null)
                                    {
                                        s.Anim = k - 1;
                                        s.MoveToAnim();
                                        isMoved = true;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    _firstMove = false;
                }
            }

            // Reaching here with no shift done means no dragged stone hit an occupied slot, so the
            // pending wait is cancelled.
            if (_firstMove)
            {
                _isWaiting = false;
            }

            // After a forced shift, the pass repeats with a freshly collected hand and stops on
            // the first pass that moves no stone.
            if (isMoved && forced)
            {
                OpenPlaceOnIstaka(true);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
