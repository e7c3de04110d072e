using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;  // allows us to use Nav Mesh Agent
using TMPro;
using System.Reflection;
using UnityEngine.UI;


[Serializable]
public class Order
{
    public string Type;
    public int Quantity;
    public Order(string type, int quantity)
    {
        Type = type;
        Quantity = quantity;
    }

}

[Serializable]
public class BoxData
{
    public string bname;
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;

    public BoxData(string nam, Vector3 pos, Quaternion rot, Vector3 scl)
    {
        bname = nam;
        position = pos;
        rotation = rot;
        scale = scl;
    }
}

[Serializable]
public class BoxDataListWrapper
{
    public List<BoxData> boxDataList;
}

public class Simulation : MonoBehaviour

{
    const string SAVE_KEY = "BoxData";
    public GameManager GM;

    public List<GameObject> boxes = new List<GameObject>();
    public List<GameObject> cars = new List<GameObject>();
    public GameObject peepParts;
    public GameObject petPrefab;
    public GameObject customerPrefab;
    public GameObject custPeepPrefab;
    public GameObject boxPrefab;


    public Renderer objRenderer; // Reference to the object
    public Color originalColor; // Store the original color
    public Material objMaterial;
    public GameObject objToDest;
    public GameObject activeCustObj;
    public Peep CPS;
    public Customer ACS;
    public int ordTot;
    public int ordCost;
    public float fadeDuration = 1f;
    public float destroyDelay = 0.5f;
    public int ordQty = 1;
    public List<Order> orders = new List<Order>();

    public float spawnInterval;
    public GameObject boxToRemove;
    int queqty;
    string questr;

    bool isProcessing = false; // Prevents multiple coroutines from running

    void Start()
    {

    }
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.C))
        {
            ClearConsole();
        }
    }

    void ClearConsole()
    {
#if UNITY_EDITOR
        var assembly = Assembly.Load("UnityEditor");
        var type = assembly.GetType("UnityEditor.LogEntries");
        MethodInfo method = type?.GetMethod("Clear", BindingFlags.Static | BindingFlags.Public);
        method?.Invoke(null, null);
#endif
    }


    public void StartFadeOut()
    {
        StartCoroutine(FadeOutAndDestroy());
    }

    IEnumerator FadeOutAndDestroy()
    {
        float elapsedTime = 0f;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            float alpha = Mathf.Lerp(1f, 0f, elapsedTime / fadeDuration);

            if (objRenderer != null)
            {
                objMaterial = objRenderer.material;
                originalColor = objMaterial.color;

                // Enable transparency
                objMaterial.SetFloat("_Mode", 2); // Set the Material rendering mode to Transparent
                objMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                objMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                objMaterial.SetInt("_ZWrite", 0); // Disable Z Writing 
                objMaterial.DisableKeyword("_ALPHATEST_ON"); // Disables the alpha test
                objMaterial.EnableKeyword("_ALPHABLEND_ON"); // Enables blending (for fading)
                objMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON"); // Disables premultiplied alpha
                objMaterial.renderQueue = 3000; // Set the material's render queue to Transparent (for proper transparency rendering)

                // Modify alpha value of the material's color
                Color newColor = originalColor;
                newColor.a = alpha;
                objRenderer.material.color = newColor;
            }

            yield return null; // Wait for next frame
        }



        yield return new WaitForSeconds(destroyDelay);
        Destroy(objToDest);
        GM.SN.ParseTargetButtons();
        GM.SN.PopTargetInfo();
    }



    public void SpawnTimeCustomers()
    {
        spawnInterval = UnityEngine.Random.Range(15f, 45f);
        Timers.TimersManager.SetTimer(GM.SN, spawnInterval, SpawnCustomers);
    }
    public void SpawnCustomers()
    {
        if (GM.SN)
        {
            GameObject peepgo = Instantiate(GM.SIM.custPeepPrefab, GM.SN.transform.parent);
            peepgo.transform.position = GM.SN.spawnLoc.transform.position;
            peepgo.name = "Customer";

            SpawnTimeCustomers();
        }
    }
    public void Deliver()
    {
        GameObject deliver = Instantiate(GM.SIM.boxPrefab);
        deliver.transform.position = GM.SN.dropLoc.transform.position;
        GM.SN.scn_msg_panel.SetActive(true);
        GM.SN.scn_msg.text = "A box was delivered.";
        deliver.name = "Delivery";
        if (!boxes.Contains(deliver))
        {
            boxes.Add(deliver);
            deliver.name = "Delivery " + boxes.Count + " #" + (DateTime.UtcNow - new DateTime(2025, 1, 1)).TotalSeconds;
        }

        SaveBoxes();

    }

    public void SaveBoxes()
    {
        List<BoxData> boxDataList = new List<BoxData>();

        foreach (GameObject box in boxes)
        {
            if (box) // Ensure box exists
            {
                BoxData data = new BoxData(box.name, box.transform.position, box.transform.rotation, box.transform.localScale);
                boxDataList.Add(data);
            }
        }
        string json = JsonUtility.ToJson(new BoxDataListWrapper { boxDataList = boxDataList });
        PlayerPrefs.SetString(SAVE_KEY, json);
        PlayerPrefs.Save();
    }


    public void LoadBoxes()
    {
        if (!PlayerPrefs.HasKey(SAVE_KEY))
        {
            Debug.LogWarning("No saved data found in PlayerPrefs!");
            return;
        }

        string json = PlayerPrefs.GetString(SAVE_KEY);
        BoxDataListWrapper wrapper = JsonUtility.FromJson<BoxDataListWrapper>(json);

        foreach (GameObject box in boxes)
        {
            Destroy(box);
        }
        boxes.Clear();

        foreach (BoxData data in wrapper.boxDataList)
        {
            // A saved box of the shop's own layout is that box, moved to where it was saved.
            GameObject box = GameObject.Find(data.bname);
            if (!box)
            {
                box = Instantiate(boxPrefab);
            }
            box.transform.position = data.position;
            box.transform.rotation = data.rotation;
            box.name = data.bname;
            box.transform.localScale = data.scale;
            boxes.Add(box);
        }
    }

    public void RemoveBoxByName(string boxName)
    {
        if (boxName != null && boxes.Find(box => box.name == boxName)) // Ensure box exists
        {
            boxToRemove = boxes.Find(box => box.name == boxName);
        }
        if (boxToRemove != null)
        {
            boxes.Remove(boxToRemove);
        }
    }

    public void DoOrder()
    {
        GM.funds -= ordTot;
        PlayerPrefs.SetInt("funds", GM.funds);
        GM.SN.lab_funds.text = "$" + GM.funds;
        GM.SN.audioSource.clip = GM.IM.timeclk_snd;
        GM.SN.audioSource.Play();

        GM.INV.IUI.ordItemCost.text = "$0";
        GM.INV.IUI.ordTotLab.text = "$0";
        GM.INV.IUI.indi.gameObject.SetActive(false);
        GM.INV.IUI.ordlab.text = "Select an item";
        GM.INV.IUI.ORDButton.gameObject.SetActive(false);


        if (GM.INV.onItemName != "")
        {
            print("do order");
            Order order = new Order(GM.INV.onItemName, ordQty);
            orders.Add(order);

            // Start processing the queue
            if (!isProcessing)
            {
                StartCoroutine(ProcessOrders());
            }
        }
    }

    IEnumerator ProcessOrders()
    {
        isProcessing = true;

        while (orders.Count > 0)
        {
            yield return new WaitForSeconds(5f); // Wait 5 seconds per order

            Order order = orders[0];
            Debug.Log($"Order Processed: Type={order.Type}, Quantity={order.Quantity}");


            // Delivery:

            queqty = order.Quantity;
            questr = order.Type;
            DeliverOrd();


            orders.RemoveAt(0); // Remove processed order
        }

        isProcessing = false;
    }

    public void DeliverOrd()
    {
        print("at deliver");
        GameObject deliver = Instantiate(GM.SIM.boxPrefab);
        deliver.transform.position = GM.SN.dropLoc.transform.position;

        Target THEORDER;
        THEORDER = deliver.GetComponent<Target>();
        THEORDER.quantity = queqty;
        THEORDER.itemType = Target.ItemType.Order;



        if (!GM.SIM.boxes.Contains(deliver))
        {
            GM.IM.audioSource.clip = GM.IM.deliver_snd;
            GM.IM.audioSource.Play();
            GM.SIM.boxes.Add(deliver);
        }

        switch (questr)
        {
            case " ":
                print("no rental item");
                break;
            case "Tires":
                THEORDER.contentType = Target.ContentType.Tires;
                break;
            case "Wheels":
                THEORDER.contentType = Target.ContentType.Wheels;
                break;
            case "Battery":
                THEORDER.contentType = Target.ContentType.Battery;
                break;
            case "Motor":
                THEORDER.contentType = Target.ContentType.Motor;
                break;
            case "Electronics":
                THEORDER.contentType = Target.ContentType.Electronics;
                break;
            case "Car":
                THEORDER.contentType = Target.ContentType.Car;
                break;
        }


        deliver.name = "Delivery #" + (DateTime.UtcNow - new DateTime(2025, 1, 1)).TotalSeconds;
        GM.SN.scn_msg.text = "A box was delivered.";
        GM.SIM.SaveBoxes();
    }
}
