/*
 * Horizontal snapping carousel. Init builds or reuses one SwipeItem per dataProvider entry, lays
 * them out at fixed spacing and calls Run, which measures the spacing and starts on the index that
 * items registered during their Init. Each frame, Update scales items by their distance from
 * center and eases scrollHolder toward targetPosition unless a drag is active. EndDrag picks the
 * snap index, kept in minSnapNum, which also answers IsFocusedOnIndex.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


[RequireComponent(typeof(EventTrigger))]

public class Swiper : MonoBehaviour
{
    [Serializable]

    public class ChangeEvent : UnityEngine.Events.UnityEvent<int> { }

    [SerializeField] List<RectTransform> snapPoints = new List<RectTransform>();
    [SerializeField] float swipeSpeedThreshold = 100f;
    [SerializeField] float swipeAmountThreshold = 10;

    float moveSpeed = 10;

    public List<Card> dataProvider;

    [SerializeField] private ChangeEvent m_Changed = new ChangeEvent();

    public RectTransform SelectedItemTransform
    {
        get => snapPoints[selectedIndex];
    }
 
    public SwipeItem itemTemplate;
    [HideInInspector] public object metadata;
    [HideInInspector] public int selectedIndex;

    enum ScrollType
    {
        Nearest,
        NextPrev,
    }
    [SerializeField] ScrollType scrollType;

	List<SwipeItem> swipeItems;

    public RectTransform scrollHolder;
    [SerializeField] RectTransform center;
    [SerializeField] Vector2 scaleRatio;
    [SerializeField] int minSnapNum;

    public int padding;
    [SerializeField] int space;

    private List<float> distance;
    private bool notSet = true;

    bool dragging;

    int snapDistance;

    float xPos;
    float dragStartTime;
    float xPosEnd;
    float contentWidth;
    private int targetPosition;

	bool assigned;

    public SwipeItem GetSwipeItem(string id) => swipeItems.Find(s => s.id == id);

    public ChangeEvent OnChanged
    {
        get { return m_Changed; }
        set { m_Changed = value; }
    }

    internal void Change(int index)
    {
        // Selecting the same index again raises no event. Init sets selectedIndex to -1, so the
        // first selection always fires.
        if(selectedIndex== index)
			return;

        selectedIndex = index;
		OnChanged.Invoke(index);
	}

    void ImmediateClose()
    {
        gameObject.SetActive(false);
    }
    float length;
    int initialFocusedIndex;
    public void Init()
    {
        swipeItems = new List<SwipeItem>();
        for(int i = 0; i < dataProvider.Count; i++)
        {
            // A child under scrollHolder named after the card id is reused; otherwise a copy of
            // itemTemplate is made and given that name.
            var current = scrollHolder.Find(dataProvider[i].id);
            SwipeItem item = null;
	        if(current == null)
	        {
		        item = Instantiate(itemTemplate, scrollHolder);
                item.name = dataProvider[i].id;
	        }
	        else{
                item = current.GetComponent<SwipeItem>();
            }
			

            item.Init(this, i, dataProvider[i].id);
            swipeItems.Add(item);
        }
        selectedIndex = -1;
        snapPoints = swipeItems.Select(x => x.GetComponent<RectTransform>()).ToList();
        //place list items at space * index + padding
        for(int i = 0; i < snapPoints.Count; i++){
            // With space 300 and padding 50, the items sit at x = 50, 350 and 650.
            snapPoints[i].localPosition = new Vector2(i * space + padding, 0 );
        }

        Run();
    }
    public void Run()
    {
        distance = new List<float>();
        if (snapPoints.Count > 1)
        {
            // snapDistance is the gap between the first two items. With fewer than two items,
            // snapDistance and length keep their earlier values.
            snapDistance = (int)(Mathf.Abs(snapPoints[1].anchoredPosition.x - snapPoints[0].anchoredPosition.x));
            length = Mathf.Abs(snapPoints[snapPoints.Count - 1].anchoredPosition.x - snapPoints[0].anchoredPosition.x);
        }
        assigned = true;
        notSet = false;

        foreach (RectTransform snapPoint in snapPoints)
            distance.Add(Mathf.Abs(center.transform.position.x - snapPoint.transform.position.x));

        if (snapPoints.Count > 0)
            contentWidth = snapPoints[0].sizeDelta.x;
        else
        {
            contentWidth = 0;
        }
        // Items set initialFocusedIndex during their Init, which runs before this, so the carousel
        // starts on that item. Index 2 with snapDistance 300 gives a target of -600.
        minSnapNum = initialFocusedIndex;

        targetPosition = minSnapNum * -snapDistance;
        xPosEnd = xPos = 0;
    }

    void Update()
    {
        if (notSet || snapPoints.Count == 0)
            return;

        for (int i = 0; i < snapPoints.Count; i++)
            distance[i] = Mathf.Abs(center.transform.position.x - snapPoints[i].transform.position.x);
        if (!dragging)
            LerpToCenter(targetPosition);
        if (distance.Count == 0 && !assigned)
            return;
        for (int i = 0; i < distance.Count; i++)
        {
            var x = distance[i];
            // With snapDistance 300 and center at x 0, an item 150 away gets 150*2/300 = 1 and a
            // scale of (3-1)*0.5 = 1. An item 450 away gets 3 and a scale of 0. Both scales are
            // then clamped to scaleRatio x..y.
            var distanceFromCenter = Mathf.Clamp(Mathf.Abs(x - center.anchoredPosition.x) * 2 / snapDistance, 0, 3);

            float scale = Mathf.Clamp((3 - distanceFromCenter) * 0.5f, scaleRatio.x, scaleRatio.y);
            snapPoints[i].transform.localScale = new Vector3(scale, scale, 1);
            // Positions are set again every frame, so any outside change to an item's local
            // position is overwritten.
            snapPoints[i].localPosition = new Vector2(i * space + padding, 0 );
        }
    }
    void LerpToCenter(float position)
    {
        // Each frame moves a deltaTime * 10 fraction of the remaining gap, so the motion slows
        // near the target.
        var newX = Mathf.Lerp(scrollHolder.anchoredPosition.x, position, Time.deltaTime * moveSpeed);
        var newPos = new Vector2(newX, scrollHolder.anchoredPosition.y);

        scrollHolder.anchoredPosition = newPos;
    }

    public void StartDrag()
    {
        dragging = true;
        xPos = Input.mousePosition.x;
        dragStartTime = Time.time;
    }

    public void EndDrag()
    {
        xPosEnd = Input.mousePosition.x;
        // A positive speed means a leftward drag, which advances to the next item. For example,
        // going from 500 to 300 px in 0.5 s gives 400 px/s.
        float swipeSpeed = (xPos - xPosEnd) / (Time.time - dragStartTime);
        float swipeAmount = Mathf.Abs((xPos - xPosEnd));
        if (scrollType == ScrollType.NextPrev)
        {
            // NextPrev ignores speed. A drag longer than 70% of the screen width moves two items
            // and any other drag moves one, with the sign setting the direction.
            if (Mathf.Abs(xPos - Input.mousePosition.x) > Screen.width * 0.7f)
            {
                minSnapNum += xPos - Input.mousePosition.x < 0 ? -2 : 2;
                minSnapNum = Mathf.Clamp(minSnapNum, 0, snapPoints.Count - 1);
            }
            else
            {
                minSnapNum += xPos - Input.mousePosition.x < 0 ? -1 : 1;
                minSnapNum = Mathf.Clamp(minSnapNum, 0, snapPoints.Count - 1);
            }
        }
        else
        {
            // swipe speed threshold reached + swipe amount threshold reached, move to next or previous snap point
            if (swipeSpeed > swipeSpeedThreshold && swipeAmount > swipeAmountThreshold)
                minSnapNum += 1;
            else if (swipeSpeed < -swipeSpeedThreshold && swipeAmount > swipeAmountThreshold)
                minSnapNum -= 1;
            // swipe speed threshold or swipe amount threshold not reached, move to closest snap point
            else
                minSnapNum = distance.IndexOf(distance.Min());
            // When a swipe is not both fast enough and long enough, the item nearest the center is
            // chosen. The result is then kept within valid indices.
            minSnapNum = Mathf.Clamp(minSnapNum, 0, snapPoints.Count - 1);
        }

        targetPosition = minSnapNum * -snapDistance;

        dragging = false;
    }

    public void ResetPos(){
        // Jumps to the first item at once instead of easing toward it.
        minSnapNum = targetPosition = 0;
        scrollHolder.localPosition = new Vector3(0, scrollHolder.localPosition.y, scrollHolder.localPosition.z);
    }
    public void SetFocusIndex(int index)
    {
        minSnapNum = index;
        targetPosition = minSnapNum * -snapDistance;
    }

    public bool IsFocusedOnIndex(int index) => index == minSnapNum;

    public void SetInitialFocusedIndex(int index)
    {
        initialFocusedIndex = index;
    }
}
