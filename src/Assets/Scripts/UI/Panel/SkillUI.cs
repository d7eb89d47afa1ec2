/*
 * Rebuilds the skill bar for a ship. It counts the ship's devices per type index and sorts the
 * types by count. It then creates one SkillButton for each type the ship has and that has a
 * nonzero super duration. The buttons are laid out left to right and bound to keys 1, 2, 3 and so
 * on.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillUI : Panel
{
    public static SkillUI Instance
    {
        get;
        private set;
    }

    public SkillButton buttonPrefab;
    private List<SkillButton> buttons = new List<SkillButton>();
    public float superTime = 5;
    public float eneryFillSpeed = 0.1f;

    private class Bucket
    {
        public Device device;
        public int num;
    }
    void Awake()
    {
        Instance = this;
    }

    public float energyAmount;
    public void Load(Ship ship)
    {
        Open();
        foreach (var b in buttons)
        {
            Destroy(b.gameObject);
        }
        buttons.Clear();
        var list = ship.GetDeviceList();
        var array = new Bucket[PartsManager.Instance.partsPrefabs.Length];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = new Bucket();
            array[i].device = PartsManager.Instance.partsPrefabs[i];
        }
        for (int i = 0; i < list.Count; i++)
        {
            array[list[i].typeIndex].num++;
        }
        // Sorts by descending count. Array.Sort is not stable, so types with equal counts may land
        // in any order.
        System.Array.Sort(array, (x, y) => y.num - x.num);
        int count = 0;
        // Only the nine most common types are considered, so partsPrefabs needs at least nine
        // entries for this loop to stay in range.
        for (int i = 0; i < 9; i++)
        {
            if (array[i].num <= 0 || array[i].device.superTimeLen == 0)
            {
                continue;
            }
            SkillButton skillButton = Instantiate(buttonPrefab) as SkillButton;
            skillButton.transform.parent = transform;
            StartCoroutine(CommonUtility.LaterSetPos(skillButton.ui, new Vector2(count * skillButton.ui.Size.x,0)));
            skillButton.device = array[i].device;
            skillButton.keycode = (KeyCode)((int)KeyCode.Alpha1 + count);
            skillButton.keyLabel.Text = (count + 1).ToString();
            skillButton.skillUI = this;
            // Example: three devices of one type give 1.2^3 * 2, about 3.46 seconds of fixed time
            // to fill.
            skillButton.maxEnergy = Mathf.Pow(1.2f, array[i].num) * 2;
            buttons.Add(skillButton);
            count++;
        }
    }

    void FixedUpdate()
    {
        energyAmount = Mathf.Min(energyAmount + eneryFillSpeed * Time.fixedDeltaTime, 1);
    }

}
