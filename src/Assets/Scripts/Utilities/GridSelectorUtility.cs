using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[Serializable]
public class GridSelectorUtility
{
    [Serializable]
    public class GridSettings
    {
        public RectTransform content;
        public RectTransform viewport;
        public Orientation orientation;

        public float scrollSensitivity = 1;
        
        /// <summary>
        /// The number of cells to fill a row or column before wrapping to the next
        /// </summary>
        public int orientationConstraint;
        public Vector2 cellSize;
        public Vector2 cellPadding;

        public GraphicRaycaster mouseRaycaster;

        private bool ValidateCenterAnchored(RectTransform trans)
        {
            if (trans == null) return true;
            return trans.anchorMax.x == 0.5f && trans.anchorMax.y == 0.5f &&
            trans.anchorMin.x == 0.5f && trans.anchorMin.y == 0.5f;
        }
    }
    
    /// <summary>
    /// Vertical fills rows of orientationConstraint cells left to right and grows downward.
    /// Horizontal fills columns top to bottom and grows rightward. Only the growing axis scrolls.
    /// </summary>
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    [Serializable]
    public class BehaviourSettings
    {
        public SelectionBehaviour selectionBehaviour;
        public SelectorPiece.MouseBehaviour mouseBehaviour;
        public Transform targetPosition;
        public float transitionTime;
        public int startingIndex;
        public bool resetIndexOnShow;
    }

    public enum SelectionBehaviour
    {
        Static,
        MoveToCenter,
        MoveToPosition,
        KeepWithinViewport,
        ScrollWheel
    }

    [Serializable]
    public class GridControls
    {
        public float activationThreshold = 0.6f;

        [Tooltip("Whether or not to move to next col/row when you've reached the end of a row/col")]
        public bool overflowInputs;

        public ConfigurableInput moveRight;
        public ConfigurableInput moveLeft;
        public ConfigurableInput moveUp;
        public ConfigurableInput moveDown;

        /// <summary>
        /// The checks run in the order right, left, up, down, and the first one that moves wins, so
        /// a call moves at most one step. Returns currentIndex when no move is possible.
        /// </summary>
        public int SelectNextGridIndex(BaseController controller, GridSettings gridSettings, int currentIndex, int cellCount)
        {
            // If overflow inputs aren't allowed, moving right at the end of a row shouldn't move to the next row 

            if (moveRight.GetInput(controller) > activationThreshold && moveRight.GetInputPositive(controller, true))
            {
                if (gridSettings.orientation == Orientation.Vertical)
                {
                    // Example with constraint 4: index 3 ends its row, so moving right stays put
                    // unless overflowInputs allows index 4. The last cell never advances.
                    if ((overflowInputs || currentIndex % gridSettings.orientationConstraint != gridSettings.orientationConstraint - 1) && currentIndex + 1 < cellCount)
                    {
                        return currentIndex + 1;
                    }
                }
                else
                {
                    // Crossing the wrapping axis jumps a whole line. With a horizontal constraint
                    // of 4, moving right from 2 goes to 6, but only if that cell exists.
                    if (currentIndex + gridSettings.orientationConstraint < cellCount)
                    {
                        return currentIndex + gridSettings.orientationConstraint;
                    }
                }
            }

            if (moveLeft.GetInput(controller) > activationThreshold && moveLeft.GetInputPositive(controller, true))
            {
                if (gridSettings.orientation == Orientation.Vertical)
                {
                    if ((overflowInputs || currentIndex % gridSettings.orientationConstraint != 0) && currentIndex > 0)
                    {
                        return currentIndex - 1;
                    }
                }
                else
                {
                    if (currentIndex - gridSettings.orientationConstraint >= 0)
                    {
                        return currentIndex - gridSettings.orientationConstraint;
                    }
                }
            }

            if (moveUp.GetInput(controller) > activationThreshold && moveUp.GetInputPositive(controller, true))
            {
                if (gridSettings.orientation == Orientation.Horizontal)
                {
                    if ((overflowInputs || currentIndex % gridSettings.orientationConstraint != 0) && currentIndex > 0)
                    {
                        return currentIndex - 1;
                    }
                }
                else
                {
                    if (currentIndex - gridSettings.orientationConstraint >= 0)
                    {
                        return currentIndex - gridSettings.orientationConstraint;
                    }
                }
            }
            
            if (moveDown.GetInput(controller) > activationThreshold && moveDown.GetInputPositive(controller, true))
            {
                if (gridSettings.orientation == Orientation.Horizontal)
                {
                    if ((overflowInputs || currentIndex % gridSettings.orientationConstraint != gridSettings.orientationConstraint - 1) && currentIndex + 1 < cellCount)
                    {
                        return currentIndex + 1;
                    }
                }
                else
                {
                    if (currentIndex + gridSettings.orientationConstraint < cellCount)
                    {
                        return currentIndex + gridSettings.orientationConstraint;
                    }
                }
            }
            
            
            return currentIndex;
        }
    }
    
    /// <summary>
    /// Used for storing a cached bounds of the content's possible positions
    /// </summary>
    public class GridContentBounds
    {
        private Vector2 _position;
        private Vector2 _size;

        public Vector2 position {get{return _position;} set{_position = value; UpdateCachedValues();}}
        public Vector2 size {get{return _size;} set{_size = value; UpdateCachedValues();}}
        public Vector2 center {get{return _position;} set{position = value;}}
        public Vector2 max {get; private set;}
        public Vector2 min {get; private set;}

        public GridContentBounds()
        {
        }
        
        public GridContentBounds(Vector2 position, Vector2 size)
        {
            this.position = position;
            this.size = size;
        }

        private void UpdateCachedValues()
        {
            max = position + size / 2;
            min = max - size;
        }
    }

    public interface IGridSelectorBehaviour
    {
        /// <summary> 
        /// The settings for the grid's size, layout, etc
        /// </summary>
        GridSettings gridSettings { get; }


        /// <summary> 
        /// The settings for selection behaviour within the grid
        /// </summary>
        BehaviourSettings behaviourSettings { get; }

        /// <summary>
        /// The content's cached bounds
        /// </summary>
        GridContentBounds CurrentContentBounds();
        Rect CurrentSelectableBounds();
        Vector3 CurrentSelectionPosition();
    }
    
    [Serializable]
    public struct GridIndex
    {
        public int x;
        public int y;
    }
    
    /// <summary>
    /// Calculates the bounds for a grid that fits to a set number of cells. Used for resizing the content to fit the slots.
    /// </summary>
    /// <param name="cellCount">Total number active cells</param>
    /// <param name="gridSettings">GridSettings</param>
    public static Rect ComputeGridBounds(int cellCount, GridSettings gridSettings)
    {
        var size = new Vector2();
        if (gridSettings.orientation == Orientation.Vertical)
        {
            // If we're vertically-oriented, we scale the width accordingly.
            size.x = gridSettings.orientationConstraint * gridSettings.cellSize.x;
            // Padding sits only between cells, so n cells have n - 1 gaps, and a single cell has
            // none.
            size.x += Mathf.Max(0, gridSettings.orientationConstraint - 1) * gridSettings.cellPadding.x;
            
            var heightConstraint = 0;
            // Float division rounded up, so a partly filled last row still counts. Zero cells give
            // a height of 0.
            heightConstraint =  Mathf.CeilToInt((float)cellCount / (float) gridSettings.orientationConstraint);
            size.y = heightConstraint * gridSettings.cellSize.y;
            size.y += Mathf.Max(0, heightConstraint - 1) * gridSettings.cellPadding.y;
        }
        else
        {
            // If we're horizontally-oriented, we scale the height accordingly.
            size.y = gridSettings.orientationConstraint * gridSettings.cellSize.y;
            size.y += Mathf.Max(0, gridSettings.orientationConstraint - 1) * gridSettings.cellPadding.y;
            
            var widthConstraint = 0;
            widthConstraint =  Mathf.CeilToInt((float)cellCount / (float) gridSettings.orientationConstraint);
            size.x = widthConstraint * gridSettings.cellSize.x;
            size.x += Mathf.Max(0, widthConstraint - 1) * gridSettings.cellPadding.x;
        }

        return new Rect(gridSettings.content.position, size);
    }

    /// <summary>
    /// Transforms a cell's index to a grid cell index, and re-orders it based on the grid's orientation
    /// </summary>
    /// <param name="index">The cell's index</param>
    /// <param name="gridSettings">The grid's configuration</param>
    public static GridIndex GetGridIndexFromCellIndex(int index, GridSettings gridSettings)
    {
        // Example with constraint 3: index 7 is (x 1, y 2) when vertical and (x 2, y 1) when
        // horizontal.
        if (gridSettings.orientation == Orientation.Vertical)
        {
            var newIndex = new GridIndex();
            newIndex.x = index % gridSettings.orientationConstraint;
            newIndex.y = index / gridSettings.orientationConstraint;

            return newIndex;
        }
        else
        {
            var newIndex = new GridIndex();
            newIndex.y = index % gridSettings.orientationConstraint;
            newIndex.x = index / gridSettings.orientationConstraint;

            return newIndex;
        }
    }
    
    /// <summary>
    /// Uses an item's index, the grid settings, and the content's current position to determine an adequate placement in the grid.
    /// </summary>
    /// <param name="index">The cell index of the given item</param>
    /// <param name="gridSettings">Grid's configuration</param>
    /// <returns>The new position for the item, in content's local space</returns>
    public static Vector2 GetItemPosition(int index, GridSettings gridSettings)
    {
        var gIndex = GetGridIndexFromCellIndex(index, gridSettings);

        return GetItemPosition(gIndex, gridSettings);
    }

    /// <summary>
    /// Uses the already transformed grid index to determine a position for the item within the content, and to make sure it's properly alligned within a grid
    /// </summary>
    /// <param name="gIndex">Transformed grid index</param>
    /// <param name="gridSettings">Grid's configuration</param>
    /// <returns>Position of cell in the grid, in content's local space</returns>
    public static Vector2 GetItemPosition(GridIndex gIndex, GridSettings gridSettings)
    {
        var itemPos = new Vector2();

        // This adjusts the position of the item to be based on the starting point in the top left (p.{0, 0})
        itemPos = Vector2.Scale(gridSettings.cellSize, new Vector2(gIndex.x, gIndex.y));
        // Scale will let us account for the effect of padding in the final result
        itemPos += Vector2.Scale(gridSettings.cellPadding, new Vector2(gIndex.x, gIndex.y));
        // We then move the point to the starting piece's (most top left) center.
        itemPos += gridSettings.cellSize / 2;
        // Then finally we move the whole thing by half its size to get the item positioned in the local space of the content container
        itemPos -= gridSettings.content.sizeDelta / 2;
        
        // Row indices grow downward while local y grows upward.
        itemPos.y *= -1;
        
        // We multiply the point by the local pixel size of the RectTransform
        itemPos = gridSettings.content.TransformPoint(itemPos);

        return itemPos;
    }

    /// <summary>
    /// Calculates the amount that needs to be added to the grid content because the selection has changed.
    /// </summary>
    /// <param name="selectionWorldPosition">Currently selected item's world position</param>
    /// <param name="gridSettings">Grid's configuration</param>
    /// <param name="behaviourSettings">Grid selection behavioural configuration</param>
    /// <param name="contentBounds">Current cached content bounds</param>
    public static Vector3 ComputeContentDeltas(Vector3 selectionWorldPosition, GridSettings gridSettings, BehaviourSettings behaviourSettings, GridContentBounds contentBounds)
    {
        // Returns the world-space shift to apply to the content this frame. It is only ever
        // non-zero along the scrolling axis.
        if (behaviourSettings.selectionBehaviour == SelectionBehaviour.Static)
        {
            return Vector3.zero;
        }
        
        var vertical = gridSettings.orientation == Orientation.Vertical;
        var horizontal = gridSettings.orientation == Orientation.Horizontal;
        
        if (behaviourSettings.selectionBehaviour == SelectionBehaviour.MoveToCenter || behaviourSettings.selectionBehaviour == SelectionBehaviour.MoveToPosition)
        {
            var targetPos = new Vector3();
            if (behaviourSettings.selectionBehaviour == SelectionBehaviour.MoveToCenter)
            {
                targetPos = gridSettings.viewport.TransformPoint(gridSettings.viewport.rect.center);
            }
            else
            {
                // MoveToPosition requires targetPosition to be assigned.
                targetPos = behaviourSettings.targetPosition.position;
            }

            var delta = targetPos - selectionWorldPosition;
            
            if (vertical)
            {
                delta.x = 0;
            }
            else if (horizontal)
            {
                delta.y = 0;
            }
            return delta;
        }

        //grabbing points
        var viewportMinAbs = gridSettings.viewport.TransformPoint(gridSettings.viewport.rect.min);
        var viewportMaxAbs = gridSettings.viewport.TransformPoint(gridSettings.viewport.rect.max);
        var contentSizeAbs = gridSettings.content.TransformVector(gridSettings.content.rect.size);
        
        //skews view to approximate center of the cell
        var cellsizea = gridSettings.content.TransformVector(gridSettings.cellSize / -2);
        var cellsizeb = gridSettings.content.TransformVector(gridSettings.cellSize / 2);

        
        
        // move bounds into content's side/space
        var vmina = viewportMinAbs - cellsizea;
        var vmaxa = viewportMaxAbs - cellsizeb;
        
        // actual possible movement area
        var sizeMaska = contentSizeAbs - (viewportMaxAbs - viewportMinAbs);
        
        
        // min content corner if the target position wasn't constrained
        var selPosConstrained = selectionWorldPosition;
        selPosConstrained.y = Mathf.Clamp(selPosConstrained.y, vmina.y, vmaxa.y);
        selPosConstrained.x = Mathf.Clamp(selPosConstrained.x, vmina.x, vmaxa.x);
        selPosConstrained.z = selectionWorldPosition.z;

        // The shift that brings the selection's centre back inside that band; zero when it is
        // already inside.
        var calcDiff = selPosConstrained - selectionWorldPosition;

        // calculated point after movement
        var calcPoint = gridSettings.content.position + calcDiff;
        
        // do nothing if we are not actually able to scroll
        // u: comparing left contact edge to right contact edge of viewport
        if (calcPoint.x > contentBounds.max.x)
        {
            calcDiff.x += contentBounds.max.x - calcPoint.x;
        }
        // calc diff for contacting min of content
        else if (calcPoint.x < contentBounds.min.x && sizeMaska.x >= 0)
        {
            calcDiff.x += contentBounds.min.x - calcPoint.x;
        }
        
        // toptobotmaxmin
        if (calcPoint.y < contentBounds.min.y)
        {
            calcDiff.y += contentBounds.min.y - calcPoint.y;
        } else if (calcPoint.y > contentBounds.max.y && sizeMaska.y >= 0)
        {
            calcDiff.y += contentBounds.max.y - calcPoint.y;
        }

        if (vertical)
        {
            calcDiff.x = 0;
        } else if (horizontal)
        {
            calcDiff.y = 0;
        }

        return calcDiff;
    }

    public static Vector3 ComputeScrollDeltas(IGridSelectorBehaviour grid)
    {
        var calcDiff = new Vector3();

        // A positive wheel value gives a negative delta. The delta is applied to both axes, and
        // the axis that does not scroll is zeroed below.
        var scrollDelta = Input.mouseScrollDelta.y * grid.gridSettings.scrollSensitivity * -1;
        var contentBounds = grid.CurrentContentBounds();
        calcDiff = new Vector3(scrollDelta, scrollDelta, 0);
        var calcPoint = grid.gridSettings.content.position + calcDiff;
        
        var contentSizeAbs = grid.gridSettings.content.TransformVector(grid.gridSettings.content.rect.size);
        var selectableBoundsSizeAbs = grid.gridSettings.content.TransformVector(grid.CurrentSelectableBounds().size);
        
        var viewportMinAbs = grid.gridSettings.viewport.TransformPoint(grid.gridSettings.viewport.rect.min);
        var viewportMaxAbs = grid.gridSettings.viewport.TransformPoint(grid.gridSettings.viewport.rect.max);
        
        var sizeMaska = contentSizeAbs - (viewportMaxAbs - viewportMinAbs);
        var selectableSizeMaska = selectableBoundsSizeAbs - (viewportMaxAbs - viewportMinAbs);
        
        // do nothing if we are not actually able to scroll
        // u: comparing left contact edge to right contact edge of viewport
        if (calcPoint.x > contentBounds.max.x)
        {
            calcDiff.x += contentBounds.max.x - calcPoint.x;
        }
        // calc diff for contacting min of content
        if (calcPoint.x < contentBounds.min.x && sizeMaska.x >= 0)
        {
            calcDiff.x += contentBounds.min.x - calcPoint.x;
        }
        
        // toptobotmaxmin
        if (calcPoint.y < contentBounds.min.y)
        {
            calcDiff.y += contentBounds.min.y - calcPoint.y;
        } else if (calcPoint.y > contentBounds.max.y && sizeMaska.y >= 0)
        {
            calcDiff.y += contentBounds.max.y - calcPoint.y;
        }

        // lock to bottom
        if (selectableSizeMaska.y < 0)
        {
            calcDiff.y = contentBounds.min.y - grid.gridSettings.content.position.y;
        }
        
        // lock to right
        if (selectableSizeMaska.x < 0)
        {
            calcDiff.x = contentBounds.max.x - grid.gridSettings.content.position.x;
        }
        
        if (grid.gridSettings.orientation == Orientation.Horizontal)
        {
            calcDiff.y = 0;
        }

        if (grid.gridSettings.orientation == Orientation.Vertical)
        {
            calcDiff.x = 0;
        }

        return calcDiff;
    }
    
    /// <summary>
    /// Each call returns a new enumerator that never finishes on its own; it ends only when the
    /// coroutine is stopped.
    /// </summary>
    public static IEnumerator GetBehaviourForSelector(IGridSelectorBehaviour grid)
    {
        return MoveContentByDeltas(grid);
    }

    static IEnumerator MoveContentByDeltas(IGridSelectorBehaviour grid)
    {
        // The velocity must persist across frames, because SmoothDamp reads and updates it.
        var contentVelocity = new Vector3();
        while (true)
        {
            // Yielding first means StartCoroutine moves nothing. Each iteration is one frame and
            // rereads the settings, so a change of selectionBehaviour takes effect on the next
            // frame.
            yield return null;
            
            var diff = Vector3.zero;
            
            var acc = grid.gridSettings.content.position;
            
            if (grid.behaviourSettings.selectionBehaviour == SelectionBehaviour.ScrollWheel)
            {
                diff = GridSelectorUtility.ComputeScrollDeltas(grid);
                // Scrolling is applied at once with no smoothing, so transitionTime has no effect
                // here.
                grid.gridSettings.content.position = acc + diff;
            }
            else
            {
                diff = GridSelectorUtility.ComputeContentDeltas(grid.CurrentSelectionPosition(), grid.gridSettings, grid.behaviourSettings, grid.CurrentContentBounds());
                acc += diff;
        
                // A transitionTime of 0, as set by ForceCompleteTransition, makes this step land
                // at or next to the target.
                grid.gridSettings.content.position = Vector3.SmoothDamp(grid.gridSettings.content.position, acc, ref contentVelocity, grid.behaviourSettings.transitionTime);
            }
        }
    }
}
