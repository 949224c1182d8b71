using UnityEngine;

/// <summary>
/// The scene's singleton: shared scene objects, colours and card frames. It starts the strings in
/// the system language, loads the user and acts on the user's save requests.
/// </summary>
public class Game : MonoBehaviour
{
    public static bool debug = false;
    public static bool autoPlay = false;

    public static Game instance;

    [Header("Scene")]
    public Canvas canvas;
    public Canvas frontCanvas;
    public Camera myCamera;
    public GameObject loadingIndicator;
    public RewardScreen rewardScreen;
    public HandMoveTo handMoveToPrefab;
    public Material matBody;
    public Material matBodyTrans;

    [Header("Cards, indexed by ITEM_CATEGORY")]
    public Sprite[] cardEqu = new Sprite[(int)ITEM_CATEGORY.INVALID];
    public Sprite[] cardEquBG = new Sprite[(int)ITEM_CATEGORY.INVALID];
    public Sprite[] cardPow = new Sprite[(int)ITEM_CATEGORY.INVALID];
    public Sprite[] cardPowBG = new Sprite[(int)ITEM_CATEGORY.INVALID];

    [Header("Colors")]
    public Color yellow = new Color(1f, 0.85f, 0f);
    public Color orange = new Color(1f, 0.5f, 0f);
    public Color brown = new Color(0.45f, 0.25f, 0.1f);

    // Auto play weights: x strength, y defense, z mana, w life.
    public Vector4 autoPlayRatio = new Vector4(1f, 0.5f, 0.25f, 0.5f);

    void Awake()
    {
        instance = this;
        Local.Init();
        Data.Load();
    }

    void Update()
    {
        if (Data.user.localSaveRequest)
        {
            Data.Save();
        }
        if (Data.user.onlineSaveRequest)
        {
            Data.user.onlineSaveRequest = false;
            StartCoroutine(GoogleCloudInterface.instance.UpdateUser(Data.user, OnlineSaveDone));
        }
    }

    void OnlineSaveDone(bool success, string reason)
    {
        if (!success)
        {
            Debug.LogWarning("Online save failed: " + reason);
        }
    }

    void OnApplicationQuit()
    {
        Data.Save();
    }
}
