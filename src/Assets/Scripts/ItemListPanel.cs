/*
 * Builds a paged, scrolling list of buttons, each tied to an arbitrary object, and reports clicks,
 * double-clicks and page changes through callbacks. objList and the children of scrollPanel are
 * kept in the same order, so index i in one matches index i in the other. A single focusIcon is
 * moved under whichever item was clicked last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ItemListPanel : TweenPanel {
    public Transform scrollPanel;
    public dfControl itemNamePrefab;
    public dfButton pageLeftButton;
    public dfButton pageRightButton;
    public dfLabel titleLabel;
    public dfLabel pageLabel;
    public dfControl waitIcon;
    public Action<object> onClickItem;
    public Action<object> onDBClickItem;
    public Action<int> onChangePage;
    public dfControl focusIcon;

    dfControl focusItem;
    dfControl lastSelectItem;

    List<object> objList = new List<object>();
    public string focusName { get; private set; }
    public int Num { get { return objList.Count; } }


    int m_PageNum;
    int m_PageIndex;

    /// <summary>
    /// Each call adds a fresh panel from the prefab to the UIRoot manager, and OnLaterClose
    /// destroys it, so an instance serves one listing.
    /// </summary>
    public static ItemListPanel CreateInstance()
    {
        dfControl d = GameObject.Find("/UIRoot").GetComponent<dfGUIManager>().AddPrefab(BattlePrefab.Instance.itemListPanelPrefab);
        d.PerformLayout();
        return d.GetComponent<ItemListPanel>();
    }

    protected override void Start()
    {
        base.Start();
        pageLeftButton.Click += delegate { pageIndex--; };
        pageRightButton.Click += delegate { pageIndex++; };
        waitIcon.IsVisible = true;
        Screen.lockCursor = false;
        focusItem = lastSelectItem = null;
    }

    protected override void OnLaterClose()
    {
        base.OnLaterClose();
        Destroy(gameObject);
    }

    public void Clear()
    {
        // The focus icon may sit inside a list item, so it is moved back under the panel before
        // the items are destroyed.
        focusIcon.transform.parent = transform;
        focusIcon.IsVisible = false;
        foreach (Transform item in scrollPanel)
        {
            Destroy(item.gameObject);
        }
        // Destroy takes effect only at the end of the frame, so the children are detached now to
        // keep the child count in step with the emptied objList.
        scrollPanel.DetachChildren();
        objList.Clear();
    }

    public int PageNum
    {
        set
        {
            m_PageNum = value;
            // Shows the 1-based current page over the total, e.g. "1/5" for index 0 of 5 pages.
            pageLabel.Text = (pageIndex + 1).ToString() + "/" + m_PageNum;
        }
    }

    int pageIndex
    {
        get { return m_PageIndex; }
        set
        {
            // Pages out of range are clamped, and the callback gets a 1-based page; with 3 pages,
            // pressing right on the last page stays at index 2 and fires nothing.
            value = Mathf.Clamp(value, 0, m_PageNum - 1);
            if (value != m_PageIndex && onChangePage != null)
            {
                onChangePage(value + 1);
            }
            m_PageIndex = value;
        }
    }

    public dfControl Add(string name, object obj, string sprite = null)
    {
        dfControl d = Instantiate(itemNamePrefab) as dfControl;
        d.name = name;
        (d as dfButton).Text = name;
        Add(d, obj);
        if(sprite!=null)
        {
            d.Find("state").GetComponent<dfSprite>().SpriteName = sprite;
        }
        return d;
    }

    public void Add(dfControl c, object obj)
    {
        waitIcon.IsVisible = false;
        c.transform.parent = scrollPanel;
        c.Click += delegate { ClickItem(obj, c); };
        c.DoubleClick += delegate
        {
            if (onDBClickItem != null)
            {
                onDBClickItem(obj);
            }
        };
        // ZOrder equals the item's index, so the visual order follows objList.
        c.ZOrder = objList.Count;
        // Selects the control again if it was the last selected item, restoring its focus.
        if (c == lastSelectItem)
        {
            ClickItem(obj, c);
            c.Focus();
        }
        objList.Add(obj);
    }

    void ClickItem(object obj, dfControl c)
    {
        try
        {
            // onClickItem fires only when a different item gains focus, so repeated clicks on the
            // focused item only move the icon.
            if (focusItem != c && onClickItem != null)
            {
                onClickItem(obj);
            }
            c.AddControl(focusIcon);
            focusIcon.Show();
            focusIcon.RelativePosition = Vector3.zero;
            lastSelectItem = focusItem = c;
            focusName = c.name;
        }
        catch (Exception e)
        {
            Debug.LogError("e:" + e.Message + ":" + e.StackTrace);
        }
    }

    public void ChangeState(Func<object, bool> func, string sprite)
    {
        for (int i = 0; i < objList.Count; ++i)
        {
            if (func(objList[i]))
            {
                // Only the first matching object's "state" sprite changes; the child index comes
                // from objList's order.
                scrollPanel.GetChild(i).Find("state").GetComponent<dfSprite>().SpriteName = sprite;
                return;
            }
        }
    }

    public void Remove(Func<object, bool> func)
    {
        for (int i = 0; i < objList.Count; ++i)
        {
            if (func(objList[i]))
            {
                // Destroy is deferred, so the child is also unparented at once; this keeps later
                // child indices aligned after RemoveAt.
                Destroy(scrollPanel.GetChild(i).gameObject);
                scrollPanel.GetChild(i).parent = null;
                objList.RemoveAt(i);
                return;
            }
        }
    }

    public void SetTitle(string title)
    {
        titleLabel.Text = title;
    }
}
