/*
 * Keeps one child of a horizontal ScrollRect's content at this object's X position. During a drag,
 * Update finds the child nearest the center each frame and reports changes through onChangeCell.
 * On release, that child becomes the target, and Update moves the content toward it, raising
 * onCenter on arrival. All distances are world X gaps, Awake takes the content from the
 * ScrollRect, and Init has to be called after the items are added.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 居中轮播：加在ScrollRect节点上。拖动时最靠近中心的item改变触发onChangeCell，
/// 松手后以MoveToCenterSpeed把最近的item移到中心，到达后触发onCenter
/// </summary>
public class ScrollViewCustom : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public float MoveToCenterSpeed = 9f;
    public event Action<int> onChangeCell;
    public event Action<int> onCenter;
    public event Action OnInitFinsh;

    public RectTransform _content;
    private ScrollRect scrollRect;

    private bool isDragging;
    private bool isMoving;
    /// <summary>
    /// Starting at -1 means the first ChangeCell reports whatever index it gets; Init sets this to
    /// 0.
    /// </summary>
    private int curIndex = -1;
    private int targetIndex;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        _content = scrollRect.content;
    }

    /// <summary>
    /// item添加完成后初始化，第一个item居中
    /// </summary>
    public void Init()
    {
        // The layout is rebuilt first so that the children's positions are final before offsets
        // are measured.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        isMoving = false;
        curIndex = 0;
        if (_content.childCount > 0)
        {
            // Shifts the content by child 0's gap: with the center at 540 and child 0 at 140, the
            // content moves 400 to the right.
            _content.position += new Vector3(OffsetToCenter(0), 0, 0);
        }
        if (OnInitFinsh != null)
        {
            OnInitFinsh();
        }
    }

    /// <summary>
    /// 移动到指定item
    /// </summary>
    public void JumpToItemByIndex(int index)
    {
        // An out-of-range index, which covers every index when the content is empty, is ignored.
        if (index < 0 || index >= _content.childCount)
        {
            return;
        }
        // curIndex is set directly, so no onChangeCell fires for a jump; only onCenter fires once
        // the move arrives.
        curIndex = index;
        targetIndex = index;
        isMoving = true;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
        // Starting a drag cancels any move still in progress.
        isMoving = false;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        int index = NearestIndex();
        // NearestIndex is -1 only when there are no children.
        if (index < 0)
        {
            return;
        }
        ChangeCell(index);
        targetIndex = index;
        isMoving = true;
    }

    void Update()
    {
        if (isDragging)
        {
            int index = NearestIndex();
            if (index >= 0)
            {
                ChangeCell(index);
            }
            return;
        }

        if (!isMoving)
        {
            return;
        }

        float offset = OffsetToCenter(targetIndex);
        // Once the gap is under 1 unit, the content jumps the rest of the way, stops, and reports
        // arrival.
        if (Mathf.Abs(offset) < 1f)
        {
            _content.position += new Vector3(offset, 0, 0);
            isMoving = false;
            if (onCenter != null)
            {
                onCenter(targetIndex);
            }
            return;
        }
        // Each frame closes a fraction of the remaining gap: with speed 9 and a frame of 1/60 s,
        // that is 0.15. Clamp01 caps the fraction at the whole gap, so a frame of 1/9 s or longer
        // lands on the target in one step without overshooting.
        _content.position += new Vector3(offset * Mathf.Clamp01(MoveToCenterSpeed * Time.deltaTime), 0, 0);
    }

    private void ChangeCell(int index)
    {
        if (index == curIndex)
        {
            return;
        }
        curIndex = index;
        if (onChangeCell != null)
        {
            onChangeCell(index);
        }
    }

    /// <summary>
    /// item到视图中心的X距离
    /// </summary>
    private float OffsetToCenter(int index)
    {
        // The result is positive when the child lies left of the center.
        return transform.position.x - _content.GetChild(index).position.x;
    }

    /// <summary>
    /// 最靠近中心的item
    /// </summary>
    private int NearestIndex()
    {
        int nearest = -1;
        float min = float.MaxValue;
        for (int i = 0; i < _content.childCount; i++)
        {
            float d = Mathf.Abs(OffsetToCenter(i));
            // The strict less-than keeps the lower index when two children are equally near.
            if (d < min)
            {
                min = d;
                nearest = i;
            }
        }
        return nearest;
    }
}
