/*
 * Checks each frame whether the spot under marker B is a free grid cell for placing a track piece.
 * A downward ray from B sets the inventory UI's valid flag and swaps the valid and not-valid
 * indicator objects. It also stores the accepted cell in IH.validCell or clears it. A second
 * downward ray from A only records what lies below A.
 */
using UnityEngine;

public class Picker : MonoBehaviour
{
    public GameManager GM;
    public GameObject A;
    public GameObject B;

    public GameObject hitAObj;
    public GameObject hitBObj;

    public RaycastHit hita;
    private Ray raya;
    public RaycastHit hitb;
    private Ray rayb;

    // Start is called before the first frame update
    void Start()
    {
        if (GameObject.Find("GameManager"))
        {
            GM = GameObject.Find("GameManager").GetComponent<GameManager>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        rayb = new Ray(B.transform.position, Vector3.down);
        raya = new Ray(A.transform.position, Vector3.down);
        // valid starts false on every hit, and each branch below settles it again. By the end of
        // the frame the flag, the indicator objects and validCell agree.
        if (Physics.Raycast(rayb, out hitb))
        {
            GM.TINV.TIUI.valid = false;
            hitBObj = hitb.transform.gameObject;
            if (hitBObj.tag == "cell")
            {
                GM.TINV.TIUI.valid = true;
                GM.TINV.TIUI.validObj.SetActive(true); 
                GM.TINV.TIUI.notvalidObj.SetActive(false);
                GM.IH.validCell = hitb.transform.gameObject;

                string targetName = hitBObj.name;
                // A cell counts as occupied when a track item's TPartName equals the cell's name,
                // and occupied cells are rejected.
                TrackItem foundItem = GM.TINV.titems.Find(titem => titem.TPartName == targetName);
                if (foundItem != null)
                {
                    print("thats bad 1");
                    GM.TINV.TIUI.valid = false;
                    GM.TINV.TIUI.validObj.SetActive(false);
                    GM.TINV.TIUI.notvalidObj.SetActive(true);
                    GM.IH.validCell = null;
                    // The first track item is the exception: its cell stays usable only when the
                    // picker's own yaw, rounded to whole degrees, equals the item's Yrot. Example:
                    // with Yrot 90, a yaw of 89.6 rounds to 90 and is valid, while a yaw of 180 is
                    // not.
                    if (foundItem == GM.TINV.titems[0])
                    {
                        print("thats START 11 ????");

                        GM.TINV.TIUI.valid = true;
                        GM.TINV.TIUI.validObj.SetActive(true);
                        GM.TINV.TIUI.notvalidObj.SetActive(false);
                        GM.IH.validCell = hitb.transform.gameObject;
                        if (foundItem.Yrot != Mathf.RoundToInt(transform.eulerAngles.y))
                        {
                            print("thats bad 22 ");
                            print("rr " + Mathf.RoundToInt(transform.eulerAngles.y));
                            GM.TINV.TIUI.valid = false;
                            GM.TINV.TIUI.validObj.SetActive(false);
                            GM.TINV.TIUI.notvalidObj.SetActive(true);
                            GM.IH.validCell = null;
                        }
                        if (foundItem.Yrot == Mathf.RoundToInt(transform.eulerAngles.y))
                        {
                            print("thats START 222????");
                            GM.TINV.TIUI.valid = true;
                            GM.TINV.TIUI.validObj.SetActive(true);
                            GM.TINV.TIUI.notvalidObj.SetActive(false);
                            GM.IH.validCell = hitb.transform.gameObject;
                        }
                        
                        
                    }
                }
            }
            else
            {
                GM.TINV.TIUI.valid = false;
                GM.TINV.TIUI.validObj.SetActive(false);
                GM.TINV.TIUI.notvalidObj.SetActive(true);
                GM.IH.validCell = null;
            }
        }
        else
        {
            GM.TINV.TIUI.valid = false;
            GM.TINV.TIUI.validObj.SetActive(false);
            GM.TINV.TIUI.notvalidObj.SetActive(true);
            GM.IH.validCell = null;
        }

        // Check if the ray hits anything
   

        if (Physics.Raycast(raya, out hita))
        {
            // Get the object that was hit
            hitAObj = hita.transform.gameObject;
        }
    }
}
