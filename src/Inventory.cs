/*
 * Shows one to three child block icons to match the game's current block count.
 */
using UnityEngine;

public class Inventory : MonoBehaviour
{

    private GameObject block1;
    private GameObject block2;
    private GameObject block3;

    private void Start() {
        block1 = transform.Find("block1").gameObject;
        block2 = transform.Find("block2").gameObject;
        block3 = transform.Find("block3").gameObject;
    }

    private void Update() {
        int blockCount = App.game.BlockCount;
        // A count of 2 shows block1 and block2 and hides block3.
        block1.SetActive(blockCount > 0);
        block2.SetActive(blockCount > 1);
        block3.SetActive(blockCount > 2);
    }
}
