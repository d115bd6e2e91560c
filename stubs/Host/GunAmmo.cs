// Stand-in for the game's GunAmmo (global namespace, as in the game's assembly): a gun's magazine and
// its row of yellow ammo blocks, with only what AmmoNumberDisplay and the example use.
using UnityEngine;
using UnityEngine.UI;

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    private int currentAmmo;
    /// <summary>The row of vanilla ammo blocks under the gun, laid out by Start.</summary>
    public Transform ammoBlocks;

    /// <summary>Fills the magazine and lays out one yellow block, 0.2 wide and 0.35 high, a round.</summary>
    private void Start()
    {
        currentAmmo = maxAmmo;
        ammoBlocks = new GameObject("AmmoBlocks").transform;
        ammoBlocks.SetParent(transform);
        ammoBlocks.localPosition = new Vector3(0f, -1.5f, 0f);
        for (int i = 0; i < maxAmmo; i++)
        {
            GameObject block = new GameObject("AmmoBlock");
            block.transform.SetParent(ammoBlocks);
            block.transform.localPosition = new Vector3(i * 0.25f, 0f, 0f);
            block.transform.localScale = new Vector3(0.2f, 0.35f, 1f);
            block.AddComponent<Image>().color = new Color(1f, 0.8f, 0.2f);
        }
    }

    public void Shoot()
    {
        if (currentAmmo > 0)
        {
            currentAmmo--;
        }
    }

    public void ReloadAmmo()
    {
        currentAmmo = maxAmmo;
    }
}
