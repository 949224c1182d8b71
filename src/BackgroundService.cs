/*
 * Shows one of 20 three-layer backgrounds from Resources and scrolls them as parallax by shifting
 * the materials' texture offsets. SetZone maps a zone to a background and a fractional position,
 * at 25 zones per background. SetBackground sets the target position and speed, and Update moves
 * offset toward it each frame before SetOffset applies it. When effects are on, weather objects
 * switch on for particular background numbers.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundService : MonoBehaviour {

    const int BACKGROUND_NUMBER = 20;

    int backgroundIndex = -1;
    public Material backgroundMat;
    public Material middlegroundMat;
    public Material foregroundMat;

    public Image imageBackground;
    public Image imageMiddleground;
    public Image imageForeground;

    public static BackgroundService instance;

    // mouvement
    float offset;
    float destRatio;
    float step;

    public GameObject[] weathers;

    void Awake()
    {
        instance = this;
        offset = 0;
        SetBackground(0);
        SetOffset();
    }

    public void StopWeathers()
    {
        foreach (GameObject go in weathers)
        {
            go.SetActive(false);
        }
    }

    public void SetZone(int zone)
    {
        // For example, zone 38 gives 37 / 25 = 1.48, so background 1 with a target offset of 0.48;
        // zone 26 gives background 1 at 0.
        float ratio = (zone-1) / 25f;
        SetBackground((int)ratio, ratio - (int)ratio);

        if (Settings.instance.showFX)
        {
            // The weathers array needs at least five entries, and only backgrounds 0, 2, 3, 6 and
            // 16 show one.
            int background = (int) ratio % BACKGROUND_NUMBER;

            weathers[0].SetActive(background == 0);
            weathers[1].SetActive(background == 2);
            weathers[2].SetActive(background == 3);
            weathers[3].SetActive(background == 6);
            weathers[4].SetActive(background == 16);
        }
    }

    public void ResetSlide()
    {
        destRatio = 0;
        offset = 0;
        step = 0;
    }

    public void SetBackground(int index, float ratio = 0, float speed = 1f)
    {
        if (index >= 0)
        {
            index %= BACKGROUND_NUMBER;

            if (index != backgroundIndex)
            {
                // Charge le nouvelle img de fond
                imageBackground.sprite = Resources.Load<Sprite>("backgrounds/B" + index.ToString("00") + "-0");
                imageMiddleground.sprite = Resources.Load<Sprite>("backgrounds/B" + index.ToString("00") + "-1");
                imageForeground.sprite = Resources.Load<Sprite>("backgrounds/B" + index.ToString("00") + "-2");
                // A missing middle or front sprite hides that layer, so a background can consist
                // of its back image alone.
                imageMiddleground.enabled = imageMiddleground.sprite != null;
                imageForeground.enabled = imageForeground.sprite != null;
                backgroundIndex = index;
            }
        }
        else
        {
            Debug.LogError("index out of range (" + index + ")");
        }

        // The target and speed are set even when the index is rejected, and offset is not reset
        // when the background changes.
        destRatio = ratio;

        //Vitesse
        step = (destRatio - offset) * speed;
    }

    void Update()
    {
        if (step == 0)
            return;

        // mouvement du backg
        offset += step * Time.deltaTime;

        // Clamps any overshoot to the target and stops the movement.
        if ( (step > 0 && offset > destRatio) || 
             (step < 0 && offset < destRatio) )
        {
            offset = destRatio;
            step = 0;
        }

        SetOffset();
    }

    void SetOffset()
    {
        backgroundMat.SetTextureOffset("_MainTex", new Vector2(offset * 0.6f, 0f));
        middlegroundMat.SetTextureOffset("_MainTex", new Vector2(offset * 0.8f, 0f));
        // The front layer moves at twice the offset, wrapped with % 1 before scaling.
        foregroundMat.SetTextureOffset("_MainTex", new Vector2(((offset * 2) % 1) * 0.8f, 0f));
    }
}
