/*
 * Shows a stack of pick-up notices, one per item, that glide into vertical slots. Up is the static
 * entry point: it reads the package count and finds or builds a node for the item. New nodes go to
 * the front of the list, so they take the lowest slot. Nodes come from a pool that reuses inactive
 * ones before cloning the prefab. Each frame the manager moves and updates every listed node, and
 * it closes itself once none remain.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GALRIDOR;

public class UIItemup : ManualBehaviour
{
    public UIItemupNode nodePrefab;

    private List<UIItemupNode> pool;
    private List<UIItemupNode> itemups;

    protected override void _OnCreate()
    {
        pool = new List<UIItemupNode>(20);
        itemups = new List<UIItemupNode>(20);
    }

    protected override void _OnFree()
    {
        // Each node is removed explicitly after freeing, so every pass shrinks the list and the
        // loop ends.
        while (itemups.Count > 0)
        {
            UIItemupNode node = itemups[0];
            node._Free();
            Remove(node);
        }
    }

    protected override void _OnUpdate()
    {
        if (itemups.Count == 0)
        {
            _Close();
            return;
        }

        for (int i = 0; i < itemups.Count; i++)
        {
            // Each frame covers a quarter of the remaining distance to slot i, at 52 px per slot.
            itemups[i].trans.anchoredPosition = Vector2.Lerp(itemups[i].trans.anchoredPosition, new Vector2(0, i * kNodeHeight), 0.25f);
            itemups[i]._Update();
        }
    }

    public static void Up(int itemId, int upCount)
    {
        if (GameMain.mainPlayer == null)
            return;
        
        if (UIRoot.instance == null)
            return;

        if (upCount <= 0)
            return;

        UIItemup self = UIRoot.instance.uiGame.itemupTips;
        bool exist;
        // The count is read after the items have been added, so the earlier count is the current
        // count minus upCount.
        int currItemCnt = GameMain.mainPlayer.package.GetItemCount(itemId);

        UIItemupNode node = self.CreateNode(itemId, out exist);
        node.SetData(itemId, upCount, currItemCnt - upCount, currItemCnt);
        if (!exist)
        {
            self.itemups.Insert(0, node);
            UIRoot.instance.uiGame.itemupTips.transform.SetAsLastSibling();
        }

        if (!self.active)
        {
            self._Open();
        }
    }

    private const int kNodeHeight = 52; // unit: px

    private UIItemupNode CreateNode(int itemId, out bool exist)
    {
        exist = false;

        for (int i = 0; i < itemups.Count; i++)
        {
            // A node for the same item that has not started fading takes the new amount instead of
            // adding another row.
            if (!itemups[i].fadeOutCalled && itemups[i].itemId == itemId)
            {
                // Node already up there 
                exist = true;
                return itemups[i];
            }
        }

        // Node is idle
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] != null && !pool[i].active)
            {
                pool[i]._Init(null);
                pool[i]._Open();
                return pool[i];
            }
        }

        // Node needs to created
        UIItemupNode node = Instantiate(nodePrefab, nodePrefab.transform.parent);
        node._Create();
        node._Init(null);
        node._Open();

        // A null pool slot is filled before the pool grows.
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] == null)
            {
                pool[i] = node;
                return node;
            }
        }

        pool.Add(node);

        return node;
    }

    public void Remove(UIItemupNode node)
    {
        itemups.Remove(node);
    }
}
