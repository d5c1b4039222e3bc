/*
 * Builds and runs a panel for swapping the box's wall, floor, ceiling and pillar parts. Init takes
 * the part catalogue and the current part names, turns each name into a list index, then fills
 * four scroll lists from one prefab, one item per catalogue entry, with the matching item
 * highlighted. The tab methods set curPartType, which picks the button that shows its selected
 * look and also tells SelectPart which category a clicked item belongs to. A click reads the index
 * back out of the item's name, passes it to ARBoxChangePartMG and re-highlights the visible list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ARBoxPartChangeUI : MonoBehaviour
{
    /// <summary>
    /// Tab buttons; InitBtnRoot expects child 0 of each to be its selected look and child 1 its
    /// unselected look.
    /// </summary>
    public GameObject WallBtn;
    public GameObject FloorBtn;
    public GameObject CeilingBtn;
    public GameObject ZhuziBtn;
    /// <summary>
    /// Cached from the tab buttons' children by InitBtnRoot; ChangeBtnUI turns on one Select object
    /// and the other three UnSelect objects.
    /// </summary>
    private GameObject WallSelect;
    private GameObject WallUnSelect;
    private GameObject FloorSelect;
    private GameObject FloorUnSelect;
    private GameObject CeilingSelect;
    private GameObject CeilingUnSelect;
    private GameObject ZhuziSelect;
    private GameObject ZhuziUnSelect;


    /// <summary>
    /// Item prefab loaded from Resources in InitUI; every list item is an instance of it.
    /// </summary>
    private GameObject BoxPartItem;
    /// <summary>
    /// Each list object needs a ScrollRect; its content holds one item per catalogue entry in
    /// catalogue order, which ReloadScrollView relies on to match child position to index.
    /// </summary>
    public GameObject WallList;
    public GameObject FloorList;
    public GameObject CeilingList;
    public GameObject ZhuziList;

    public ARBoxChangePartMG m_ARBoxChangePartMG;
    enum PartType { Wall, Floor, Ceiling, Zhuzi };
    PartType curPartType;
    /// <summary>
    /// Index into the matching ARBoxPartData list of the part shown as chosen; starts as the
    /// configured part's position, or 0.
    /// </summary>
    int wallSelectId;
    int floorSelectId;
    int ceilingSelectId;
    int zhuziSelectId;
    ARBoxPartData m_ARBoxPartData;
    ARBoxPartConfig m_ARBoxPartConfig;
    //初始化场景配置
    public void Init(ARBoxPartData aRBoxPartData, ARBoxPartConfig aRBoxPartConfig)
    {
        // Must run before the panel is used: the lists and highlight state are only built here,
        // and CheckConfig reads both objects before InitUI draws from them.
        m_ARBoxPartData = aRBoxPartData;
        m_ARBoxPartConfig = aRBoxPartConfig;
        // CheckConfig runs first so the select ids are set before the list builders compare each
        // row against them.
        CheckConfig();
        InitUI();
    }

    /// <summary>
    /// Turns each configured part name into the index of the first catalogue entry with the same
    /// unityname, e.g. wallName "Wall_defult" matching Wall[2] gives wallSelectId 2; with no match
    /// the index stays 0.
    /// </summary>
    private void CheckConfig()
    {
        wallSelectId = 0;
        // Names shorter than two characters skip the search and keep index 0.
        if (m_ARBoxPartConfig.wallName.Length > 1)
        {
            for (int i = 0; i < m_ARBoxPartData.Wall.Count; i++)
            {
                string name = m_ARBoxPartData.Wall[i].unityname;
                if (m_ARBoxPartConfig.wallName == name)
                {
                    wallSelectId = i;
                    // The first match wins if several entries share the unityname.
                    break;
                }
            }
        }
        floorSelectId = 0;
        if (m_ARBoxPartConfig.floorName.Length>1)
        {

            for (int i = 0; i < m_ARBoxPartData.Floor.Count; i++)
            {
                string name = m_ARBoxPartData.Floor[i].unityname;
                if (m_ARBoxPartConfig.floorName == name)
                {
                    floorSelectId = i;
                    break;
                }
            }
        }
        ceilingSelectId = 0;
        if (m_ARBoxPartConfig.ceilingName.Length > 1)
        {

            for (int i = 0; i < m_ARBoxPartData.Ceiling.Count; i++)
            {
                string name = m_ARBoxPartData.Ceiling[i].unityname;
                if (m_ARBoxPartConfig.ceilingName == name)
                {
                    ceilingSelectId = i;
                    break;
                }
            }
        }
        zhuziSelectId = 0;
        // Only the pillar name is null-checked here; null counts as no preference and leaves index
        // 0.
        if (m_ARBoxPartConfig.pillorsName != null && m_ARBoxPartConfig.pillorsName.Length > 1)
        {

            for (int i = 0; i < m_ARBoxPartData.Pillors.Count; i++)
            {
                string name = m_ARBoxPartData.Pillors[i].unityname;
                if (m_ARBoxPartConfig.pillorsName == name)
                {
                    zhuziSelectId = i;
                    break;
                }
            }
        }
    }

    //初始化UI
    private void InitUI()
    {
        // Button children must be cached before ShowChangeWall calls ChangeBtnUI, and the prefab
        // must be loaded before the list builders instantiate it.
        InitBtnRoot();
        BoxPartItem = Resources.Load("Prefabs/BoxPartItem") as GameObject;
        InitWallList();
        InitFloorList();
        InitCeilingList();
        InitZhuziList();
        // The panel opens on the wall tab.
        ShowChangeWall();
    }

    /// <summary>
    /// Caches the two look children of each tab button and shows the wall tab as selected.
    /// </summary>
    private void InitBtnRoot()
    {
        curPartType = PartType.Wall;
        WallSelect = WallBtn.transform.GetChild(0).gameObject;
        WallUnSelect = WallBtn.transform.GetChild(1).gameObject;
        FloorSelect = FloorBtn.transform.GetChild(0).gameObject;
        FloorUnSelect = FloorBtn.transform.GetChild(1).gameObject;
        CeilingSelect = CeilingBtn.transform.GetChild(0).gameObject;
        CeilingUnSelect = CeilingBtn.transform.GetChild(1).gameObject;
        ZhuziSelect = ZhuziBtn.transform.GetChild(0).gameObject;
        ZhuziUnSelect = ZhuziBtn.transform.GetChild(1).gameObject;
        ChangeBtnUI();
    }
    /// <summary>
    /// Shows the selected look on the current tab's button and the unselected look on the other
    /// three.
    /// </summary>
    private void ChangeBtnUI()
    {
        switch (curPartType)
        {
            case PartType.Wall:
                WallSelect.SetActive(true);
                WallUnSelect.SetActive(false);
                FloorSelect.SetActive(false);
                FloorUnSelect.SetActive(true);
                CeilingSelect.SetActive(false);
                CeilingUnSelect.SetActive(true);
                ZhuziSelect.SetActive(false);
                ZhuziUnSelect.SetActive(true);
                break;
            case PartType.Floor:
                WallSelect.SetActive(false);
                WallUnSelect.SetActive(true);
                FloorSelect.SetActive(true);
                FloorUnSelect.SetActive(false);
                CeilingSelect.SetActive(false);
                CeilingUnSelect.SetActive(true);
                ZhuziSelect.SetActive(false);
                ZhuziUnSelect.SetActive(true);
                break;
            case PartType.Ceiling:
                WallSelect.SetActive(false);
                WallUnSelect.SetActive(true);
                FloorSelect.SetActive(false);
                FloorUnSelect.SetActive(true);
                CeilingSelect.SetActive(true);
                CeilingUnSelect.SetActive(false);
                ZhuziSelect.SetActive(false);
                ZhuziUnSelect.SetActive(true);
                break;
            case PartType.Zhuzi:
                WallSelect.SetActive(false);
                WallUnSelect.SetActive(true);
                FloorSelect.SetActive(false);
                FloorUnSelect.SetActive(true);
                CeilingSelect.SetActive(false);
                CeilingUnSelect.SetActive(true);
                ZhuziSelect.SetActive(true);
                ZhuziUnSelect.SetActive(false);
                break;

        }
    }

    /// <summary>
    /// Each tab handler sets curPartType first, which SelectPart later reads to route a click, then
    /// shows only that category's list, so clicks can only come from the list matching curPartType.
    /// </summary>
    public void ShowChangeWall()
    {
        curPartType = PartType.Wall;
        ChangeBtnUI();
        WallList.SetActive(true);
        FloorList.SetActive(false);
        CeilingList.SetActive(false);
        ZhuziList.SetActive(false);
    }

    public void ShowChangeFloor()
    {
        curPartType = PartType.Floor;
        ChangeBtnUI();
        WallList.SetActive(false);
        FloorList.SetActive(true);
        CeilingList.SetActive(false);
        ZhuziList.SetActive(false);
    }

    public void ShowChangeCeiling()
    {
        curPartType = PartType.Ceiling;
        ChangeBtnUI();
        WallList.SetActive(false);
        FloorList.SetActive(false);
        CeilingList.SetActive(true);
        ZhuziList.SetActive(false);
    }
    public void ShowChangeZhuzi()
    {
        curPartType = PartType.Zhuzi;
        ChangeBtnUI();

        WallList.SetActive(false);
        FloorList.SetActive(false);
        CeilingList.SetActive(false);
        ZhuziList.SetActive(true);
    }

    /// <summary>
    /// Hides the whole panel and resets to the wall tab so that the next time it is shown it opens
    /// there.
    /// </summary>
    public void FinishChange()
    {
        this.gameObject.SetActive(false);
        ShowChangeWall();
    }

    /// <summary>
    /// Creates one item per wall entry under the ScrollRect content, in catalogue order, shows its
    /// icon and name, and lights PartSelect only on the row equal to wallSelectId; the floor,
    /// ceiling and pillar builders do the same for their lists.
    /// </summary>
    private void InitWallList()
    {
        ScrollRect wallScroll = WallList.GetComponent<ScrollRect>();
        for (int i=0;i< m_ARBoxPartData.Wall.Count;i++)
        {
            GameObject partItem = GameObject.Instantiate(BoxPartItem);
            // partItem is declared inside the loop, so each listener passes its own item rather
            // than the last one built.
            partItem.GetComponent<Button>().onClick.AddListener(() =>
            {
                SelectPart(partItem);
            });
            // The suffix after the underscore is the catalogue index that SelectPart parses back,
            // so the prefix must not contain another underscore.
            partItem.name = "ARBoxPartWall_"+i;
            // Passing false keeps the prefab's local layout instead of its world position.
            partItem.transform.SetParent(wallScroll.content.transform, false);
            // The prefab must have PartImgRoot/PartImg, PartName and PartSelect children; the icon
            // is fetched from the entry's imgurl by an IconCtrl added here.
            partItem.transform.Find("PartImgRoot/PartImg").gameObject.AddComponent< IconCtrl>().LoadIconByUrl(m_ARBoxPartData.Wall[i].imgurl);
            partItem.transform.Find("PartName").GetComponent<Text>().text = m_ARBoxPartData.Wall[i].name;
            Transform partSelect = partItem.transform.Find("PartSelect");
            if (wallSelectId==i)
            {
                partSelect.gameObject.SetActive(true);
            }
            else
            {
                partSelect.gameObject.SetActive(false);

            }
        }
    }

    private void InitFloorList()
    {
        ScrollRect floorScroll = FloorList.GetComponent<ScrollRect>();
        for (int i = 0; i < m_ARBoxPartData.Floor.Count; i++)
        {
            GameObject partItem = GameObject.Instantiate(BoxPartItem);
            partItem.GetComponent<Button>().onClick.AddListener(() =>
            {
                SelectPart(partItem);
            });
            partItem.name = "ARBoxPartFloor_" + i;
            partItem.transform.SetParent(floorScroll.content.transform, false);
            partItem.transform.Find("PartImgRoot/PartImg").gameObject.AddComponent<IconCtrl>().LoadIconByUrl(m_ARBoxPartData.Floor[i].imgurl);
            partItem.transform.Find("PartName").GetComponent<Text>().text = m_ARBoxPartData.Floor[i].name;
            Transform partSelect = partItem.transform.Find("PartSelect");
            if (floorSelectId == i)
            {
                partSelect.gameObject.SetActive(true);
            }
            else
            {
                partSelect.gameObject.SetActive(false);

            }
        }
    }

    private void InitCeilingList()
    {
        ScrollRect ceilingScroll = CeilingList.GetComponent<ScrollRect>();
        for (int i = 0; i < m_ARBoxPartData.Ceiling.Count; i++)
        {
            GameObject partItem = GameObject.Instantiate(BoxPartItem);
            partItem.GetComponent<Button>().onClick.AddListener(() =>
            {
                SelectPart(partItem);
            });
            partItem.name = "ARBoxPartCeiling_" + i;
            partItem.transform.SetParent(ceilingScroll.content.transform, false);
            partItem.transform.Find("PartImgRoot/PartImg").gameObject.AddComponent<IconCtrl>().LoadIconByUrl(m_ARBoxPartData.Ceiling[i].imgurl);
            partItem.transform.Find("PartName").GetComponent<Text>().text = m_ARBoxPartData.Ceiling[i].name;
            Transform partSelect = partItem.transform.Find("PartSelect");
            if (ceilingSelectId == i)
            {
                partSelect.gameObject.SetActive(true);
            }
            else
            {
                partSelect.gameObject.SetActive(false);

            }
        }
    }
    private void InitZhuziList()
    {
        ScrollRect zhuziScroll = ZhuziList.GetComponent<ScrollRect>();
        for (int i = 0; i < m_ARBoxPartData.Pillors.Count; i++)
        {
            GameObject partItem = GameObject.Instantiate(BoxPartItem);
            partItem.GetComponent<Button>().onClick.AddListener(() =>
            {
                SelectPart(partItem);
            });
            partItem.name = "ARBoxPartPillors_" + i;
            partItem.transform.SetParent(zhuziScroll.content.transform, false);
            partItem.transform.Find("PartImgRoot/PartImg").gameObject.AddComponent<IconCtrl>().LoadIconByUrl(m_ARBoxPartData.Pillors[i].imgurl);
            partItem.transform.Find("PartName").GetComponent<Text>().text = m_ARBoxPartData.Pillors[i].name;
            Transform partSelect = partItem.transform.Find("PartSelect");
            if (zhuziSelectId == i)
            {
                partSelect.gameObject.SetActive(true);
            }
            else
            {
                partSelect.gameObject.SetActive(false);

            }
        }
    }

    /// <summary>
    /// Reads the index from the clicked item's name, e.g. "ARBoxPartFloor_3" gives 3, stores it as
    /// the current category's selection, asks ARBoxChangePartMG to apply it, then redraws the
    /// highlight.
    /// </summary>
    private void SelectPart(GameObject go)
    {
        int index = 0;
        // If the suffix is not a number, TryParse writes 0, so the first entry is chosen.
        int.TryParse(go.name.Split('_')[1], out index);
        switch (curPartType)
        {
            case PartType.Wall:
                wallSelectId = index;
                m_ARBoxChangePartMG.ChangeWall(wallSelectId);
                break;
            case PartType.Floor:
                floorSelectId = index;
                m_ARBoxChangePartMG.ChangeFloor(floorSelectId);
                break;
            case PartType.Ceiling:
                ceilingSelectId = index;
                m_ARBoxChangePartMG.ChangeCeiling(ceilingSelectId);
                break;
            case PartType.Zhuzi:
                zhuziSelectId = index;
                m_ARBoxChangePartMG.ChangePillars(zhuziSelectId);
                break;
        }
        // Only the current category's list is refreshed, since only its selection can have
        // changed.
        ReloadScrollView();
    }
    //刷新选择UI
    private void ReloadScrollView()
    {
        // Walks the visible list's items and turns PartSelect on just for the child whose position
        // equals the stored index; this holds because the builders add items in catalogue order.
        ScrollRect scroll = null;
        switch (curPartType)
        {
            case PartType.Wall:
                scroll = WallList.GetComponent<ScrollRect>();
                for (int i = 0; i < scroll.content.childCount; i++)
                {
                    Transform partSelect = scroll.content.GetChild(i).Find("PartSelect");
                    if (wallSelectId == i)
                    {
                        partSelect.gameObject.SetActive(true);
                    }
                    else
                    {
                        partSelect.gameObject.SetActive(false);

                    }
                }
                break;
            case PartType.Floor:
                scroll = FloorList.GetComponent<ScrollRect>();
                for (int i = 0; i < scroll.content.childCount; i++)
                {
                    Transform partSelect = scroll.content.GetChild(i).Find("PartSelect");
                    if (floorSelectId == i)
                    {
                        partSelect.gameObject.SetActive(true);
                    }
                    else
                    {
                        partSelect.gameObject.SetActive(false);

                    }
                }
                break;
            case PartType.Ceiling:
                scroll = CeilingList.GetComponent<ScrollRect>();
                for (int i = 0; i < scroll.content.childCount; i++)
                {
                    Transform partSelect = scroll.content.GetChild(i).Find("PartSelect");
                    if (ceilingSelectId == i)
                    {
                        partSelect.gameObject.SetActive(true);
                    }
                    else
                    {
                        partSelect.gameObject.SetActive(false);

                    }
                }
                break;
            case PartType.Zhuzi:
                scroll = ZhuziList.GetComponent<ScrollRect>();
                for (int i = 0; i < scroll.content.childCount; i++)
                {
                    Transform partSelect = scroll.content.GetChild(i).Find("PartSelect");
                    if (zhuziSelectId == i)
                    {
                        partSelect.gameObject.SetActive(true);
                    }
                    else
                    {
                        partSelect.gameObject.SetActive(false);

                    }
                }
                break;

        }
    }


}
