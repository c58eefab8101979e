// Stand-in for the EnhancedScroller asset (EnhancedUI.EnhancedScroller): a recycling list that asks its
// delegate for every cell and lays the cells out under its own object; it scrolls and draws nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        internal EnhancedScrollerCellView prefab;
    }

    public class EnhancedScroller : MonoBehaviour
    {
        readonly List<EnhancedScrollerCellView> active = new List<EnhancedScrollerCellView>();
        readonly List<EnhancedScrollerCellView> recycled = new List<EnhancedScrollerCellView>();
        public IEnhancedScrollerDelegate Delegate { get; set; }

        /// <summary>Recycles the cells shown, then sizes and fetches a cell for each item, in order.</summary>
        public void ReloadData(float scrollPositionFactor = 0)
        {
            foreach (var cell in active.Where(c => c != null))
            {
                cell.gameObject.SetActive(false);
                recycled.Add(cell);
            }
            active.Clear();
            if (Delegate == null) return;
            int count = Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++) Delegate.GetCellViewSize(this, i);
            for (int i = 0; i < count; i++)
            {
                var cell = Delegate.GetCellView(this, i, i);
                cell.transform.SetAsLastSibling();
                cell.gameObject.SetActive(true);
                active.Add(cell);
            }
        }

        /// <summary>A recycled cell made from this prefab, or a new one.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var cell = recycled.FirstOrDefault(c => c != null && c.prefab == cellPrefab);
            if (cell != null) recycled.Remove(cell);
            else
            {
                cell = Instantiate(cellPrefab, transform);
                cell.prefab = cellPrefab;
            }
            return cell;
        }
    }
}
