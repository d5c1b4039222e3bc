/*
 * Lets the user long-press a model icon, either one already placed in a numbered GeZhi cell or an
 * entry in the scroll list, and drag it onto a cell, onto the DropBox, or back. LeanTouch finger
 * events drive this in three steps: DragStrat notes which item was touched, FingerUpdate starts
 * the drag after a 0.3 second hold and moves the icon, and FingerUp chooses between placing,
 * dropping and restoring. Object names carry the indices: cells are GeZhi_<cell>, placed icons
 * ModelIcon_<model> and list entries ARBoxModelItem_<model>, and the part after '_' is parsed
 * throughout. Placements and drops of placed icons raise one of four events with cell_model
 * strings. Init must run before touches are handled, since it builds the list and loads the
 * prefabs the drag code clones.
 */
using Lean.Touch;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class DragAndPut : MonoBehaviour
{
    /// <summary>
    /// Icon being dragged: a placed ModelIcon, or a fresh clone when the drag began in the scroll
    /// list.
    /// </summary>
    private Transform target;
    /// <summary>
    /// Cell the dragged icon came from; stays null for clones from the list, and the release code
    /// uses that null to tell the two sources apart.
    /// </summary>
    private Transform origntrans;
    /// <summary>
    /// Cell under the finger at release, set by TouchOnPut; a hit on another icon resolves to that
    /// icon's parent cell.
    /// </summary>
    private Transform destination;
    /// <summary>
    /// Bin object located by name in Awake; it is scaled up while the finger hovers over it.
    /// </summary>
    private Transform dropBoxTrans;

    /// <summary>
    /// Set once the press has stayed on the same item for more than 0.3 seconds; until then finger
    /// movement is left to the scroll list.
    /// </summary>
    private bool canDrag;

    /// <summary> 模型列表 </summary>
    public GameObject ScrollViewPrefab;
    public GameObject NoModelTipPrefab;
    /// <summary>
    /// ScrollRect of the list; disabled during a drag so the list does not scroll under the finger.
    /// </summary>
    private ScrollRect _scrollView;
    /// <summary>
    /// Prefabs loaded from Resources in InitScrollview: a list entry with Icon and Name children,
    /// and a bare icon placed in cells.
    /// </summary>
    private GameObject ModelItemObj;
    private GameObject ModelIconObj;

    /// <summary> 模型数组 </summary>
    private List<ARModel> aRModels;
    /// <summary>
    /// Cell layout: each config names a cell idx and a model by fileModName.
    /// </summary>
    private List<ARModelConfig> aRModelConfigList;

    public delegate void OnChangedHandler(string orign, string dest);
    /// <summary>
    /// Raised for a move between cells as ("fromCell_modelNowThere", "toCell_movedModel"); the
    /// first model is -1 when the target cell was empty.
    /// </summary>
    public event OnChangedHandler onChanged;

    public delegate void OnAddHandler(string orign);
    /// <summary>
    /// Raised with "cell_model" when a list model lands in an empty cell.
    /// </summary>
    public event OnAddHandler onAdd;

    /// <summary> 替换事件，orign里面包含原始位置id，换为的车型名称，dest里面包含目的的id，原车型名称  </summary>
    public delegate void OnReplaceHandler(string orign, string dest);
    /// <summary>
    /// Called with ("cell_oldModel", "cell_newModel") when a list model replaces the icon in an
    /// occupied cell.
    /// </summary>
    public event OnReplaceHandler OnReplace;

    public delegate void OnDropHandler(string orign);
    /// <summary>
    /// Raised with "cell_model" when a placed icon is dropped on the DropBox and returns to the
    /// list.
    /// </summary>
    public event OnDropHandler onDrop;

    /// <summary>
    /// Finger-down time, compared in FingerUpdate to detect the long press.
    /// </summary>
    private DateTime start_time;

    /// <summary>
    /// True only while the current touch began on a draggable item and has stayed on it;
    /// FingerUpdate ignores the finger otherwise.
    /// </summary>
    private bool enable;

    /// <summary>
    /// Name of the item hit at finger down; FocusTarget checks that the finger is still over an
    /// object with this exact name.
    /// </summary>
    private string firstTargetName;

    public void Awake()
    {
        // GameObject.Find only returns active objects, so DropBox must be active when this
        // component wakes.
        dropBoxTrans = GameObject.Find("DropBox").transform;
    }

    /// <summary>
    /// Copies both lists, then builds the scroll list before the cells, because InitScrollview
    /// loads the ModelIcon prefab that InitDisplayPanel clones.
    /// </summary>
    public void Init(List<ARModel> model_list, List<ARModelConfig> confings)
    {
        aRModels = new List<ARModel>();
        aRModelConfigList = new List<ARModelConfig>();

        canDrag = false;
        // The lists are new, but the ARModel objects are the caller's, so later showModel changes
        // are visible through the caller's list too.
        aRModels.AddRange(model_list);
        aRModelConfigList.AddRange(confings);

        InitScrollview();

        InitDisplayPanel();
    }

    private void OnEnable()
    {
        // LeanTouch events are static, so the handlers are removed in OnDisable; otherwise a
        // disabled or destroyed instance would keep receiving touches.
        LeanTouch.OnFingerDown += DragStrat;
        LeanTouch.OnFingerUpdate += FingerUpdate;
        LeanTouch.OnFingerUp += FingerUp;
    }

    private void OnDisable()
    {
        LeanTouch.OnFingerDown -= DragStrat;
        LeanTouch.OnFingerUpdate -= FingerUpdate;
        LeanTouch.OnFingerUp -= FingerUp;
    }

    /// <summary>拖拽开始事件</summary>
    private void DragStrat(LeanFinger finger)
    {
        // Every touch starts undragged; enable is set only when the press lands on a placed icon
        // or list entry, and FingerUp clears it again.
        canDrag = false;
        start_time = DateTime.Now;
        if (TouchOnDrag(finger.ScreenPosition) == true)
        {
            enable = true;
            return;
        }
    }

    private void FingerUpdate(LeanFinger finger)
    {
        if (enable == false)
        {
            return;
        }

        // Dragging phase: the icon follows the finger in its parent's local space and the DropBox
        // grows to 1.2 while hovered.
        if (canDrag == true)
        {
            _scrollView.enabled = false;
            // Retries the lookup if no target was set when the hold completed.
            if (target == null)
            {
                GetTarget(finger.ScreenPosition);
            }
            Vector2 localPos;
            Vector2 position = finger.ScreenPosition;
            // A null camera is what RectTransformUtility expects for a Screen Space Overlay
            // canvas; the position is applied only when the point converts.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(target.parent as RectTransform, position, null, out localPos))
            {
                target.localPosition = localPos;
            }

            if (IsDrop(position) == true)
            {
                dropBoxTrans.localScale = new Vector3(1.2f, 1.2f, 1f);
            }
            else
            {
                dropBoxTrans.localScale = new Vector3(1f, 1f, 1f);
            }
        }
        else
        {
            // Waiting phase: the finger must stay on the item first touched. Example: held still
            // for 0.25 s nothing happens; at the first update after 0.3 s the drag starts. Sliding
            // off the item earlier hands the gesture back to the scroll view and stops drag
            // handling for this touch.
            if (FocusTarget(finger.ScreenPosition) == true)
            {
                if ((DateTime.Now - start_time).TotalSeconds > 0.3d)
                {
                    canDrag = true;
                    GetTarget(finger.ScreenPosition);
                    return;
                }
            }
            else
            {
                _scrollView.enabled = true;
                enable = false;
                return;
            }
        }
    }

    private void FingerUp(LeanFinger finger)
    {
        //解除禁止滑动
        _scrollView.enabled = true;
        enable = false;
        // A short tap, or a touch that left its item before the hold completed, ends here without
        // moving anything.
        if (canDrag == false)
        {
            return;
        }
        dropBoxTrans.localScale = new Vector3(1, 1, 1);
        canDrag = false;
        // Cell placement is tested before the bin, so a point that hits both a cell and the
        // DropBox counts as a placement.
        if (TouchOnPut(finger.ScreenPosition) == true)
        {
            ChangeGeZhi();
        }
        else if (IsDrop(finger.ScreenPosition) == true)
        {
            Dropped();
        }
        else
        {
            Restore();
        }
        // origntrans must be null again before the next drag, because GetTarget sets it only for
        // placed icons and a leftover value would make a list clone look like a cell icon.
        target = null;
        destination = null;
        origntrans = null;
    }

    private bool TouchOnDrag(Vector2 ScreenPosition)
    {
        List<RaycastResult> RaycastResult = LeanTouch.RaycastGui(ScreenPosition);
        bool retb = false;
        foreach (var item in RaycastResult)
        {
            // The first hit that is a placed icon or a list entry wins, and its name is remembered
            // for FocusTarget.
            if (item.gameObject.name.Contains("ModelIcon"))
            {
                firstTargetName = item.gameObject.transform.name;
                return true;
            }
            if (item.gameObject.name.Contains("ARBoxModelItem"))
            {
                firstTargetName = item.gameObject.transform.name;
                return true;
            }
        }
        return retb;
    }

    private bool FocusTarget(Vector2 ScreenPosition)
    {
        List<RaycastResult> RaycastResult = LeanTouch.RaycastGui(ScreenPosition);
        bool retb = false;
        foreach (var item in RaycastResult)
        {
            // Compares names exactly, not with Contains as TouchOnDrag does.
            if (item.gameObject.name == firstTargetName)
            {
                return true;
            }
        }
        return retb;
    }

    private void GetTarget(Vector2 ScreenPosition)
    {
        List<RaycastResult> RaycastResult = LeanTouch.RaycastGui(ScreenPosition);
        foreach (var item in RaycastResult)
        {
            // Placed icon: enlarged to 1.5 and its cell moved to the last sibling, so the cell
            // draws above neighbouring cells during the drag.
            if (item.gameObject.name.Contains("ModelIcon"))
            {
                target = item.gameObject.transform;
                target.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                origntrans = target.parent;
                int siblingIndex = origntrans.parent.childCount - 1;
                origntrans.SetSiblingIndex(siblingIndex);

                Handheld.Vibrate();
                break;
            }
            else if (item.gameObject.name.Contains("ARBoxModelItem"))
            {
                // List entry: the model index after '_' (ARBoxModelItem_3 gives 3) names a new
                // clone ModelIcon_3; origntrans stays null for it.
                int index = int.Parse(item.gameObject.name.Split('_')[1]);
                //克隆对象
                GameObject obj = Instantiate<GameObject>(ModelIconObj);
                obj.name = "ModelIcon" + "_" + index;
                target = obj.transform;
                // Parenting the clone to this component's own transform keeps it out of the
                // ScrollRect content while it is dragged.
                target.SetParent(transform, false);
                target.localScale = new Vector3(1.5f, 1.5f, 1.5f);

                Vector2 localPos;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(target.parent as RectTransform, ScreenPosition, null, out localPos))
                {
                    target.localPosition = localPos;
                }

                IconCtrl ctrl = obj.AddComponent<IconCtrl>();
                ctrl.LoadIconByUrl(aRModels[index].imgGrid);

                Handheld.Vibrate();
                break;
            }
        }
    }

    private bool TouchOnPut(Vector2 ScreenPosition)
    {
        List<RaycastResult> RaycastResult = LeanTouch.RaycastGui(ScreenPosition);
        bool retb = false;
        foreach (var item in RaycastResult)
        {
            // The dragged icon is itself under the finger, so hits with its name are skipped; the
            // first GeZhi cell or other icon found becomes destination.
            if (item.gameObject.name != target.name)
            {
                if (item.gameObject.name.Contains("GeZhi"))
                {
                    destination = item.gameObject.transform;
                    retb = true;
                    break;
                }
                else if (item.gameObject.name.Contains("ModelIcon"))
                {
                    destination = item.gameObject.transform.parent;
                    retb = true;
                    break;
                }
            }
        }

        return retb;
    }

    private bool IsDrop(Vector2 ScreenPosition)
    {
        List<RaycastResult> RaycastResult = LeanTouch.RaycastGui(ScreenPosition);
        bool retb = false;
        foreach (var item in RaycastResult)
        {
            // Any hit whose name contains DropBox counts as being over the bin.
            if (item.gameObject.name.Contains("DropBox"))
            {
                retb = true;
                break;
            }
        }
        return retb;
    }

    private void ChangeGeZhi()
    {
        // Cell-to-cell move. The code reads child 0 of a cell as its text and child 1 as its icon,
        // so more than one child means the target cell is occupied.
        if (origntrans != null)/// 网格内部交换
        {
            if (destination.childCount > 1)
            {
                // Swap: the resident icon goes back to the origin cell and the two labels trade
                // text.
                Transform other = destination.GetChild(1);
                //设置target
                target.localPosition = Vector3.zero;
                target.localScale = Vector3.one;
                target.SetParent(destination, false);

                other.localPosition = Vector3.zero;
                other.localScale = Vector3.one;
                other.SetParent(origntrans, false);

                //修改文本描述
                Transform dstTxtTrans = destination.GetChild(0);
                Transform origntxtTrans = origntrans.GetChild(0);
                Text dstText = dstTxtTrans.GetComponent<Text>();
                Text origntext = origntxtTrans.GetComponent<Text>();
                string oldTex = dstText.text;

                dstText.text = origntext.text;
                origntext.text = oldTex;

                if (onChanged != null)/// 增加保存信息
                {
                    // Example: ModelIcon_2 dragged from GeZhi_1 onto GeZhi_4 holding ModelIcon_7
                    // sends ("1_7", "4_2").
                    string start_idx = origntrans.name.Split('_')[1];
                    string start_geZhi = other.name.Split('_')[1];
                    string content_1 = start_idx + "_" + start_geZhi;

                    string end_idx = destination.name.Split('_')[1];
                    string end_geZhi = target.name.Split('_')[1];
                    string content_2 = end_idx + "_" + end_geZhi;
                    onChanged.Invoke(content_1, content_2);
                }
            }
            else/// 网格内部没有交换
            {
                target.localPosition = Vector3.zero;
                target.localScale = Vector3.one;
                target.SetParent(destination, false);

                //修改文本描述
                Transform dstTxtTrans = destination.GetChild(0);
                Transform origntxtTrans = origntrans.GetChild(0);
                Text dstText = dstTxtTrans.GetComponent<Text>();
                Text origntext = origntxtTrans.GetComponent<Text>();
                dstText.text = origntext.text;
                // The origin cell is now empty, so its label is cleared.
                origntext.text = "";

                if (onChanged != null)/// 增加保存信息
                {
                    string start_idx = origntrans.name.Split('_')[1];
                    // -1 marks the origin cell as left empty; moving ModelIcon_2 from GeZhi_1 to
                    // an empty GeZhi_4 sends ("1_-1", "4_2").
                    string start_geZhi = "-1";
                    string content_1 = start_idx + "_" + start_geZhi;

                    string end_idx = destination.name.Split('_')[1];
                    string end_geZhi = target.name.Split('_')[1];
                    string content_2 = end_idx + "_" + end_geZhi;
                    onChanged.Invoke(content_1, content_2);
                }
            }
        }
        else if (destination.childCount > 1)/// 替换
        {
            Transform dstModelTxtTrans = destination.GetChild(0);
            Transform dstModelIconTrans = destination.GetChild(1);

            int new_model_idx = int.Parse(target.name.Split('_')[1]);

            string old_geZhi_idx = destination.name.Split('_')[1];
            string old_model_idx = dstModelIconTrans.name.Split('_')[1];
            // Example: list model 5 onto GeZhi_2 holding ModelIcon_3 gives orign_content "2_3" and
            // new_model_idx_s "2_5".
            string orign_content = old_geZhi_idx + "_" + old_model_idx;

            string new_model_idx_s = old_geZhi_idx + "_" + new_model_idx;

            Text dstModelText = dstModelTxtTrans.GetComponent<Text>();
            int oldShowModelIndex = int.Parse(dstModelIconTrans.name.Split('_')[1]);
            dstModelText.text = aRModels[new_model_idx].styleName;
            // showModel false means the model is placed and is kept out of the list.
            aRModels[new_model_idx].showModel = false;

            if (dstModelIconTrans != null)
            {
                // DestroyImmediate removes the old icon from the hierarchy at once, so the target
                // becomes the cell's second child within this same frame.
                DestroyImmediate(dstModelIconTrans.gameObject);
            }
            target.localPosition = Vector3.zero;
            target.localScale = Vector3.one;
            target.SetParent(destination, false);

            //Scorllview
            Transform scrollIconTrans = _scrollView.content.transform.Find("ARBoxModelItem" + "_" + new_model_idx);
            if (scrollIconTrans.gameObject)
            {
                DestroyImmediate(scrollIconTrans.gameObject);
            }

            // The displaced model gets a new list entry built the same way InitScrollview builds
            // them, but appended at the end of the list rather than in index order.
            if (oldShowModelIndex < aRModels.Count)
            {
                aRModels[oldShowModelIndex].showModel = true;
                GameObject obj = Instantiate(ModelItemObj);
                obj.name = "ARBoxModelItem" + "_" + oldShowModelIndex;
                obj.transform.SetParent(_scrollView.content.transform, false);
                IconCtrl iconCtrl = obj.transform.Find("Icon").gameObject.AddComponent<IconCtrl>();
                iconCtrl.LoadIconByUrl(aRModels[oldShowModelIndex].imgGrid);

                obj.transform.Find("Name").GetComponent<Text>().text = aRModels[oldShowModelIndex].styleName;
            }

            // Rechecks whether any model is left for the list so the empty tip matches.
            CheckScorllView();
            if (OnReplace != null)
            {
                OnReplace(orign_content, new_model_idx_s);
            }
        }
        else
        {
            // List model onto an empty cell.
            target.localPosition = Vector3.zero;
            target.localScale = Vector3.one;
            target.SetParent(destination, false);
            Transform modelTextTrans = destination.GetChild(0);
            Text modeltext = modelTextTrans.GetComponent<Text>();

            int index = int.Parse(target.name.Split('_')[1]);
            modeltext.text = aRModels[index].styleName;
            aRModels[index].showModel = false;

            //Scorllview
            Transform scrollIconTrans = _scrollView.content.transform.Find("ARBoxModelItem" + "_" + index);
            if (scrollIconTrans.gameObject)
            {
                DestroyImmediate(scrollIconTrans.gameObject);
            }
            CheckScorllView();
            if (onAdd != null)/// 增加保存信息
            {
                // Example: list model 5 onto an empty GeZhi_2 sends "2_5".
                string geZhi_s = destination.name.Split('_')[1];
                string content = geZhi_s + "_" + index;
                onAdd.Invoke(content);
            }
        }
    }

    private void Dropped()
    {
        // A list clone dropped on the bin is just discarded; its model never left the list, so no
        // event is raised.
        if (origntrans == null)//摸出的
        {
            if (target.gameObject)
            {
                //销毁自己
                DestroyImmediate(target.gameObject);
            }
            return;
        }

        string origin_location_idx = origntrans.name.Split('_')[1];
        string model_name_idx = target.name.Split('_')[1];

        int new_show_model_index = int.Parse(model_name_idx);

        string drop_content = origin_location_idx + "_" + model_name_idx;

        // Cells are looked up as direct children of this transform named GeZhi_<idx>.
        Transform orignTxtTrans = transform.Find("GeZhi_" + origin_location_idx).transform.GetChild(0);
        Text orignText = orignTxtTrans.GetComponent<Text>();
        orignText.text = "";

        if (target.gameObject)
        {
            DestroyImmediate(target.gameObject);
        }

        //Scorllview
        if (new_show_model_index < aRModels.Count)
        {
            aRModels[new_show_model_index].showModel = true;
            GameObject obj = Instantiate(ModelItemObj);
            obj.name = "ARBoxModelItem" + "_" + new_show_model_index;
            obj.transform.SetParent(_scrollView.content.transform, false);
            IconCtrl iconCtrl = obj.transform.Find("Icon").gameObject.AddComponent<IconCtrl>();
            iconCtrl.LoadIconByUrl(aRModels[new_show_model_index].imgGrid);

            obj.transform.Find("Name").GetComponent<Text>().text = aRModels[new_show_model_index].styleName;
        }

        CheckScorllView();
        if (onDrop != null) /// 增加保存信息
        {
            // Example: ModelIcon_3 dropped from GeZhi_2 sends "2_3".
            onDrop(drop_content);
        }
    }

    private void Restore()
    {
        // Released elsewhere: a placed icon snaps back to its cell at normal scale, while a list
        // clone is destroyed.
        if (origntrans != null)
        {
            target.localPosition = Vector3.zero;
            target.localScale = Vector3.one;
            target.SetParent(origntrans, false);
        }
        else
        {
            if (target.gameObject)
            {
                DestroyImmediate(target.gameObject);
            }
        }
    }

    private void InitDisplayPanel()
    {
        List<ARModelConfig> configs = aRModelConfigList;
        foreach (var item in configs)
        {
            // Each config places one icon; a config whose model name matches nothing is logged and
            // skipped, leaving its cell empty.
            string gezhi_name = "GeZhi" + "_" + item.idx;
            Transform geZhi_tf = transform.Find(gezhi_name);
            string model_name = item.modelName;
            int index = GetARModelByName(model_name);
            if (index < 0 || index >= aRModels.Count)
            {
                TraceLog.Instance.Log("[ARBoxShowScene] InitDisplayPanel excaption index : " + index, LogLevel.Error, true);
                continue;
            }

            GameObject icon = Instantiate<GameObject>(ModelIconObj);
            // The ModelIcon_<index> name is what the drag code later parses to recover the model.
            icon.name = "ModelIcon" + "_" + index;
            icon.transform.SetParent(geZhi_tf, false);

            IconCtrl iconCtrl = icon.AddComponent<IconCtrl>();
            iconCtrl.LoadIconByUrl(aRModels[index].imgGrid);

            // The label is found here by the name ModelName, while the drag code reads it as the
            // cell's first child.
            Transform modelNameTrans = geZhi_tf.Find("ModelName");
            Text txt = modelNameTrans.GetComponent<Text>();
            txt.text = aRModels[index].styleName;
        }
    }

    /// <summary>
    /// 在模型数组里找到名字符合的模型
    /// </summary>
    private int GetARModelByName(string name)
    {
        // Returns the first match whose showModel is false, else the last match, else -1. Example:
        // models named A at 1 (shown) and 4 (not shown) give 4.
        int index = -1;
        for (int i = 0; i < aRModels.Count; i++)
        {
            ARModel model = aRModels[i];
            if (model.fileModName == name)
            {
                index = i;
                if (model.showModel == false)
                {
                    break;
                }
            }
        }
        return index;
    }

    /// <summary>
    /// 列表中没有可显示的模型时显示提示
    /// </summary>
    private void CheckScorllView()
    {
        for (int i = 0; i < aRModels.Count; i++)
        {
            ARModel model = aRModels[i];
            if (model.showModel == true)
            {
                NoModelTipPrefab.SetActive(false);
                return;
            }
        }
        NoModelTipPrefab.SetActive(true);
    }

    private void InitScrollview()
    {
        // Prefabs are loaded from a Resources folder by path; the as cast yields null if the asset
        // is not a GameObject.
        ModelItemObj = Resources.Load("Prefabs/ARBoxModelItem") as GameObject;
        ModelIconObj = Resources.Load("Prefabs/ModelIcon") as GameObject;
        _scrollView = ScrollViewPrefab.GetComponent<ScrollRect>();
        for (int i = 0; i < aRModels.Count; i++)
        {
            ARModel model = aRModels[i];
            if (model.showModel == true)
            {
                GameObject obj = Instantiate(ModelItemObj);
                // Entries are named by model index, not list position, so the index stays valid as
                // entries are later added and removed.
                obj.name = "ARBoxModelItem" + "_" + i;
                obj.transform.SetParent(_scrollView.content.transform, false);
                IconCtrl iconCtrl = obj.transform.Find("Icon").gameObject.AddComponent<IconCtrl>();
                iconCtrl.LoadIconByUrl(aRModels[i].imgGrid);

                obj.transform.Find("Name").GetComponent<Text>().text = model.styleName;
                // The tip is only hidden here; CheckScorllView later decides when to show it.
                NoModelTipPrefab.SetActive(false);
            }
        }
    }
}
