/*
 * Fills a list entry's text and image fields from a track piece record, then spawns the matching
 * prefab from GM.TINV at the record's position and heading. The GameManager lookup in Start is
 * repeated inside SetTrackItemData, because the method can be called on a freshly created entry
 * before its Start has run.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TrackItemUI : MonoBehaviour
{
    public GameManager GM;
    
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI v3Text;
    public TextMeshProUGUI rottext;
    public TextMeshProUGUI indextext;
    public Image lockIcon;
    public Image itemImg;

    private void Start()
    {
        GM = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    //Add track info
    public void SetTrackItemData(TrackItem trackitem)
    {
        if(GM == null)
        {
            GM = GameObject.Find("GameManager").GetComponent<GameManager>();
        }
        itemNameText.text = trackitem.TPartName;
        // The entry's own GameObject takes the piece name as well, the same name the spawned piece
        // gets below.
        name = trackitem.TPartName;

        v3Text.text = trackitem.PartPos.ToString();
        rottext.text = trackitem.Yrot.ToString();
        indextext.text = trackitem.Type.ToString();
        
        lockIcon.enabled = trackitem.IsLocked;

        GameObject placedTrack = null;
        // Type -1 maps to start, 1 to straight, 2 to left and 3 to right; any other value spawns
        // nothing, and the placement block is skipped.
        switch (trackitem.Type)
        {
            case -1:
                placedTrack = Instantiate(GM.TINV.start);
                break;
            case 1:
                placedTrack = Instantiate(GM.TINV.straight);
                break;
            case 2:
                placedTrack = Instantiate(GM.TINV.left);
                break;
            case 3:
                placedTrack = Instantiate(GM.TINV.right);
                break;
        }
        if(placedTrack != null)
        {
            // track items attributes
            placedTrack.name = trackitem.TPartName;
            placedTrack.transform.position = trackitem.PartPos;
            // Parenting after the position is set keeps that world position, because assigning
            // transform.parent preserves world placement.
            placedTrack.transform.parent = GM.TINV.transform;
            placedTrack.transform.eulerAngles = new Vector3(0, trackitem.Yrot, 0);
            GM.TINV.TIUI.placedTrk = placedTrack;
            GM.TINV.picker.transform.position = GM.TINV.TIUI.movetopos;
            GM.TINV.picker.transform.rotation = GM.TINV.TIUI.movetorot;
            GM.TINV.TIUI.settingTrk = false;
        }
    }
}
