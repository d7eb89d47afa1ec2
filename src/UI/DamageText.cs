/*
 * Pooled damage label that holds its transform, panel and label; being popped from the pool does
 * no setup.
 */
using UnityEngine;

public class DamageText : MonoBehaviour, PoolObj
{
    public Transform trans;
    public dfPanel panel;
    public dfLabel lable;

    public void OnPop(PoolManager manager)
    {
    }
}
