/*
 * Lets the user turn the loaded photo in quarter turns and drag a four-corner frame over it. It
 * then resamples the framed quadrilateral into a square PNG in the cache directory and moves on to
 * StateMaskPhoto. Init loads the image named by the Scenario filenames, sizes both display images
 * to the image's orientation and places the eight dots on the image bounds. Update reads a single
 * touch each frame and drags all the dots, one corner or one edge midpoint. Every change goes
 * through UpdateCorner, which clamps the corners, rebuilds the midpoints, colours the dots and
 * redraws the lines. DoCrop reads the corners relative to the same display rect that UpdateCorner
 * clamps against.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO;
using System.Linq;

public class StateCropPhoto : StateProcess
{
    const bool debug = false;

    /// <summary>
    /// Time.time at which the current quarter turn started; Rotating derives both the size
    /// animation and the moment to commit the turn from it.
    /// </summary>
    float rotatingTime = -1;
    /// <summary>
    /// Frame countdown: while it is positive, Update decrements it, blocks all input and calls
    /// DoCrop once it drops below 1; -1 means no crop is pending.
    /// </summary>
    int cropRequest = -1;

    /// <summary>
    /// Side length in pixels of the saved crop; a quarter of it (128) is also the minimum gap
    /// LockEdges and UpdateCorner keep across the frame.
    /// </summary>
    public const int CROPPER_SIZE = 512;

    public RawImage rawImage_sheet;
    public Image image_sheet;
    Texture2D texture2D;
    public Camera mainCamera;

    string filename;

    /// <summary>
    /// Direction of the quarter turn in progress: 1 is counterclockwise, -1 is clockwise and 0 is
    /// idle.
    /// </summary>
    int rotating = 0;
    /// <summary>
    /// Dot dragged by the current touch; when null, the next touch frame picks one.
    /// </summary>
    RectTransform currentDot = null;
    /// <summary>
    /// Set when a touch starts far from every dot, so the whole frame follows the finger until
    /// release.
    /// </summary>
    bool moveAll = false;
    /// <summary>
    /// Line i is drawn from corner 2i to the next corner clockwise.
    /// </summary>
    public RectTransform[] lines;
    /// <summary>
    /// Even indices are corners clockwise from top-left (0 top-left, 2 top-right, 4 bottom-right, 6
    /// bottom-left) and odd indices are the midpoints between their neighbours; ExtendCorners and
    /// UpdateCorner only position them when there are exactly eight.
    /// </summary>
    public RectTransform[] dots = new RectTransform[8];

    public ArianeZone arianeZone;

    public Material mat;
    /// <summary>
    /// When true, a corner drag also moves the two neighbouring corners, so the frame stays an
    /// axis-aligned rectangle.
    /// </summary>
    bool squareMode = true;

    Vector3 mousePos = Vector3.zero;
    public RectTransform buttonRight;
    public RectTransform buttonLeft;
    public RectTransform buttonOK;
    public RectTransform buttonBack;

    /// <summary>
    /// Screen rects of the four buttons, cached in Init, so a touch that starts on a button never
    /// selects or drags the frame.
    /// </summary>
    Rect rectButtonRight;
    Rect rectButtonLeft;
    Rect rectButtonOK;
    Rect rectButtonBack;

    public GameObject imageSquare;
    public GameObject imageNSquare;

    public override void Init()
    {
        // Missing names fall back from later stages: cropped takes final, then original takes
        // cropped, so the first non-null of original, cropped and final is loaded.
        Scenario.instance.filenameCropped = Scenario.instance.filenameCropped ?? Scenario.instance.filenameFinal;
        Scenario.instance.filenameOriginal = Scenario.instance.filenameOriginal ?? Scenario.instance.filenameCropped;
        filename = Scenario.instance.filenameOriginal;

        // Null only when all three names were null.
        if (filename == null)
        {
            Debug.LogError("No extra filename");
            StateMachine.SetState(typeof(StateSelectCreationMethod));
            return;
        }

        // Clears any frame countdown left from a previous visit.
        cropRequest = -1;
        buttonRight.gameObject.SetActive(true);
        buttonLeft.gameObject.SetActive(true);
        buttonOK.gameObject.SetActive(true);
        buttonBack.gameObject.SetActive(true);

        // Placeholder size; LoadImage replaces it with the dimensions of the decoded file, while
        // an empty name keeps the 4x4 placeholder.
        texture2D = new Texture2D(4, 4);
        if (!string.IsNullOrEmpty(filename))
        {
            // A missing file yields null bytes and sends the machine back to the previous state.
            var bytes = System.IO.File.Exists(Data.cacheDirectory + filename) ? System.IO.File.ReadAllBytes(Data.cacheDirectory + filename) : null;
            if (bytes == null)
            {
                Debug.LogError("Cannot load file: " + filename);
                StateMachine.SetState(previousState);
                return;
            }
            texture2D.LoadImage(bytes);
        }
        rawImage_sheet.texture = texture2D;
        currentDot = null;
        moveAll = false;

        rawImage_sheet.transform.localRotation = Quaternion.identity;
        image_sheet.transform.localRotation = Quaternion.identity;
        // Portrait images get a 768x1024 display area and all others 765x576; both display images
        // are always sized together, so bounds are read from rawImage_sheet alone.
        if(texture2D.height > texture2D.width)
        {
            rawImage_sheet.rectTransform.sizeDelta = new Vector2(768, 1024);
            image_sheet.rectTransform.sizeDelta = new Vector2(768, 1024);
        }
        else
        {
            rawImage_sheet.rectTransform.sizeDelta = new Vector2(765, 576);
            image_sheet.rectTransform.sizeDelta = new Vector2(765, 576);
        }

        // Puts the corners on the display bounds first so the initial frame covers the whole
        // image; UpdateCorner then applies the margin rules and draws the lines.
        ExtendCorners();

        UpdateCorner();

        rectButtonRight = Draw.GetScreenRect(buttonRight);
        rectButtonLeft = Draw.GetScreenRect(buttonLeft);
        rectButtonOK = Draw.GetScreenRect(buttonOK);
        rectButtonBack = Draw.GetScreenRect(buttonBack);

        arianeZone.Refresh();

        // The tutorial hand is built from the top-left corner position and the image centre.
        if (Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.DO_CROP))
        {
            var endPos = dots[0].transform.position;
            var startPos = image_sheet.transform.position;

            HandMoveTo.Create(0, endPos, startPos, "Center image with the fence");
        }
    }

    public void Update()
    {
		// While a crop countdown runs, input and rotation are skipped; for example, a value of 2
		// calls DoCrop on the second frame.
		if (cropRequest > 0) {
			cropRequest--;
			if (cropRequest < 1) {
				DoCrop ();
			}
			return;
		}
		if (Input.GetButtonDown("Cancel")) OnClickBack();

        // Advances any running quarter turn before touch handling, so the dots are re-clamped to
        // the new size in the same frame the turn ends.
        Rotating();

        imageSquare.SetActive(squareMode);
        imageNSquare.SetActive(!squareMode);
        
		// Only single-finger input drags; any other touch count ends the drag in the else branch.
		if (InputInterface.touchCount() == 1)
        {
			mousePos = InputInterface.position();
            Vector3 deltaPos = InputInterface.deltaPosition();
			if (moveAll)
            {
                // The screen delta is converted through two world points so the dots follow the
                // finger in world space; worldDeltapos is before minus now, hence the negated
                // Translate.
                Vector2 mousePosBefore = mousePos - deltaPos;
                Vector2 mousePosNow = mousePos;
                Vector2 worldDeltapos = mainCamera.ScreenToWorldPoint(mousePosBefore) - mainCamera.ScreenToWorldPoint(mousePosNow);

                foreach (var dot in dots)
                {
                    dot.transform.Translate(-worldDeltapos);
                }
                UpdateCorner();
            }
            else if (currentDot == null)
            {
                // First frame of a touch: picks the dot nearest in screen space, unless the touch
                // lies on a button.
                Vector2 mouse = mousePos;
                if (rectButtonRight.Contains(mouse) || rectButtonLeft.Contains(mouse) || rectButtonBack.Contains(mouse) || rectButtonOK.Contains(mouse)) return;
                float nearestDistance = float.MaxValue;
                foreach (var dot in dots)
                {
                    var dist = Vector2.Distance(mouse, mainCamera.WorldToScreenPoint(dot.position));
                    if(dist < nearestDistance)
                    {
                        nearestDistance = dist;
                        currentDot = dot;
                    }
                }
                // Beyond a tenth of the screen width from every dot, for example over 108 px on a
                // 1080-wide screen, the touch moves the whole frame instead.
                if (nearestDistance > Screen.width / 10f)
                {
                    moveAll = true;
                    currentDot = null;
                }
                else
                {
                    moveAll = false;
                }
            }
            else if (deltaPos.magnitude > 0)
            {
                // The index is parsed from the GameObject name after its first four characters, so
                // each dot's name has to end in its array index or int.Parse throws.
                string nbDot = currentDot.name.Substring(4);
                int nb = int.Parse(nbDot);

                // Even indices are corners and odd ones are edge midpoints.
                bool isCorner = nb % 2 == 0;
                if (isCorner)
                {
                    Vector2 mousePosBefore = mousePos - deltaPos;
                    Vector2 mousePosNow = mousePos;
                    Vector2 worldDeltapos = mainCamera.ScreenToWorldPoint(mousePosBefore) - mainCamera.ScreenToWorldPoint(mousePosNow);
                    currentDot.transform.Translate(-worldDeltapos);
                    // Pushes the corner back so it stays at least 128 local units from the corners
                    // on the opposite sides.
                    LockEdges(nb);

                    if (squareMode)
                    {
                        // sign picks which neighbour copies x and which copies y: for corner 2,
                        // corner 4 takes its x and corner 0 its y; for corner 0 (sign -1), corner
                        // 6 takes its x and corner 2 its y.
                        int sign = nb == 2 || nb == 6 ? 1 : -1;
                        RectTransform otherCorner; 
                        otherCorner = dots[(nb + dots.Length + 2 * sign) % dots.Length];
                        
                        otherCorner.position = new Vector3(currentDot.position.x, otherCorner.position.y);

                        otherCorner = dots[(nb + dots.Length - 2 * sign) % dots.Length];
                        otherCorner.position = new Vector3(otherCorner.position.x, currentDot.position.y);
                    }

                    UpdateCorner();
                }
                else
                {
                    // A midpoint drag moves the two corners of that edge along the frame's width
                    // axis, scaling each from the opposite corner on its side.
                    Vector2 mousePosBefore = mousePos - deltaPos;
                    Vector2 mousePosNow = mousePos;
                    Vector2 worldDeltapos = mainCamera.ScreenToWorldPoint(mousePosBefore) - mainCamera.ScreenToWorldPoint(mousePosNow);
                    Vector2 dirWidth = currentDot.position - dots[(nb+4)%dots.Length].position;
                    // coefDirWidth is the new length over the old along dirWidth, which runs from
                    // the opposite midpoint; for example, dirWidth (100,0) and a finger move of
                    // +10 in x gives 110·100/10000 = 1.1.
                    float coefDirWidth = Vector2.Dot(dirWidth - worldDeltapos, dirWidth) / dirWidth.sqrMagnitude;
                    // For nb 3, corners 2 and 4 are scaled from 0 and 6; for nb 1, corners 0 and 2
                    // are scaled from 6 and 4.
                    Vector3 v1 = dots[(nb + dots.Length - 1) % dots.Length].position - dots[(nb + dots.Length - 3) % dots.Length].position;
                    dots[(nb + dots.Length - 1) % dots.Length].position = v1 * coefDirWidth + dots[(nb + dots.Length - 3) % dots.Length].position;
                    Vector3 v2 = dots[(nb + 1) % dots.Length].position - dots[(nb + 3) % dots.Length].position;
                    dots[(nb + 1) % dots.Length].position = v2 * coefDirWidth + dots[(nb + 3) % dots.Length].position;
                    // Both moved corners are then held at the minimum gap, and UpdateCorner
                    // rebuilds the midpoints from them.
                    LockEdges((nb + 1) % dots.Length);
                    LockEdges((nb - 1) % dots.Length);

                    UpdateCorner();
                }
            }

        }
        else
        {
            // Releasing the touch ends whole-frame moves and deselects the dot, repainting it
            // white.
            moveAll = false;
            if (currentDot != null)
            {
                currentDot = null;
                UpdateCorner();
            }
        }
    }

    /// <summary>
    /// Keeps corner nb at least margin (512/4 = 128) inside the two corners on the opposite sides,
    /// in the dots' local space, so the frame cannot collapse or turn inside out; odd indices match
    /// no case. For corner 0, x is capped at min(x2, x4) − 128 and y is raised to max(y4, y6) +
    /// 128.
    /// </summary>
    void LockEdges(int nb)
    {
        float margin = StateCropPhoto.CROPPER_SIZE / 4;
        switch (nb)
        {
            case 0:
                if (dots[0].localPosition.x > Mathf.Min(dots[2].localPosition.x, dots[4].localPosition.x) - margin)
                {
                    dots[0].localPosition = new Vector3(Mathf.Min(dots[2].localPosition.x, dots[4].localPosition.x) - margin, dots[0].localPosition.y, 0);
                }
                if (dots[0].localPosition.y < Mathf.Max(dots[4].localPosition.y, dots[6].localPosition.y) + margin)
                {
                    dots[0].localPosition = new Vector3(dots[0].localPosition.x, Mathf.Max(dots[4].localPosition.y, dots[6].localPosition.y) + margin, 0);
                }
                break;
            case 2:
                if (dots[2].localPosition.x < Mathf.Max(dots[0].localPosition.x, dots[6].localPosition.x) + margin)
                {
                    dots[2].localPosition = new Vector3(Mathf.Max(dots[0].localPosition.x, dots[6].localPosition.x) + margin, dots[2].localPosition.y, 0);
                }
                if (dots[2].localPosition.y < Mathf.Max(dots[4].localPosition.y, dots[6].localPosition.y) + margin)
                {
                    dots[2].localPosition = new Vector3(dots[2].localPosition.x, Mathf.Max(dots[4].localPosition.y, dots[6].localPosition.y) + margin, 0);
                }
                break;
            case 4:
                if (dots[4].localPosition.x < Mathf.Max(dots[0].localPosition.x, dots[6].localPosition.x) + margin)
                {
                    dots[4].localPosition = new Vector3(Mathf.Max(dots[0].localPosition.x, dots[6].localPosition.x) + margin, dots[4].localPosition.y, 0);
                }
                if (dots[4].localPosition.y > Mathf.Min(dots[0].localPosition.y, dots[2].localPosition.y) - margin)
                {
                    dots[4].localPosition = new Vector3(dots[4].localPosition.x, Mathf.Min(dots[0].localPosition.y, dots[2].localPosition.y) - margin, 0);
                }
                break;
            case 6:
                if (dots[6].localPosition.x > Mathf.Min(dots[2].localPosition.x, dots[4].localPosition.x) - margin)
                {
                    dots[6].localPosition = new Vector3(Mathf.Min(dots[2].localPosition.x, dots[4].localPosition.x) - margin, dots[6].localPosition.y, 0);
                }
                if (dots[6].localPosition.y > Mathf.Min(dots[0].localPosition.y, dots[2].localPosition.y) - margin)
                {
                    dots[6].localPosition = new Vector3(dots[6].localPosition.x, Mathf.Min(dots[0].localPosition.y, dots[2].localPosition.y) - margin, 0);
                }
                break;
        }
    }

    /// <summary>
    /// Places the corners on the display rect built from offsetMin and sizeDelta, with the
    /// midpoints halfway between; with any count other than eight dots it does nothing.
    /// </summary>
    void ExtendCorners()
    {
        var rect = new Rect(rawImage_sheet.rectTransform.offsetMin, rawImage_sheet.rectTransform.sizeDelta);

        if (dots.Length == 8)
        {
            dots[0].anchoredPosition3D = new Vector2(rect.xMin, rect.yMax);
            dots[2].anchoredPosition3D = new Vector2(rect.xMax, rect.yMax);
            dots[4].anchoredPosition3D = new Vector2(rect.xMax, rect.yMin);
            dots[6].anchoredPosition3D = new Vector2(rect.xMin, rect.yMin);
            dots[1].anchoredPosition3D = (dots[0].anchoredPosition + dots[2].anchoredPosition)/2;
            dots[3].anchoredPosition3D = (dots[2].anchoredPosition + dots[4].anchoredPosition)/2;
            dots[5].anchoredPosition3D = (dots[4].anchoredPosition + dots[6].anchoredPosition)/2;
            dots[7].anchoredPosition3D = (dots[6].anchoredPosition + dots[0].anchoredPosition)/2;
        }

    }

    /// <summary>
    /// Reapplies the frame rules after any change: corners are first clamped into the display rect,
    /// then kept at least margin from its far sides, and then midpoints, dot colours and lines are
    /// rebuilt.
    /// </summary>
    void UpdateCorner()
    {
        float margin = StateCropPhoto.CROPPER_SIZE / 4;
        var rect = new Rect(rawImage_sheet.rectTransform.offsetMin, rawImage_sheet.rectTransform.sizeDelta);

        if (dots.Length == 8)
        {
            // Step one keeps each corner inside the rect; for example, top-left x is raised to at
            // least xMin and its y lowered to at most yMax.
            dots[0].anchoredPosition3D = new Vector2(Mathf.Max(dots[0].anchoredPosition.x, rect.xMin), Mathf.Min(dots[0].anchoredPosition.y, rect.yMax));
            dots[2].anchoredPosition3D = new Vector2(Mathf.Min(dots[2].anchoredPosition.x, rect.xMax), Mathf.Min(dots[2].anchoredPosition.y, rect.yMax));
            dots[4].anchoredPosition3D = new Vector2(Mathf.Min(dots[4].anchoredPosition.x, rect.xMax), Mathf.Max(dots[4].anchoredPosition.y, rect.yMin));
            dots[6].anchoredPosition3D = new Vector2(Mathf.Max(dots[6].anchoredPosition.x, rect.xMin), Mathf.Max(dots[6].anchoredPosition.y, rect.yMin));


            // Step two keeps room across the image; for example, top-left x ≤ xMax − 128 and y ≥
            // yMin + 128, so at least 128 units remain to its right and below it.
            dots[0].anchoredPosition3D = new Vector2(Mathf.Min(dots[0].anchoredPosition.x, rect.xMax-margin), Mathf.Max(dots[0].anchoredPosition.y, rect.yMin+margin));
            dots[2].anchoredPosition3D = new Vector2(Mathf.Max(dots[2].anchoredPosition.x, rect.xMin+margin), Mathf.Max(dots[2].anchoredPosition.y, rect.yMin+margin));
            dots[4].anchoredPosition3D = new Vector2(Mathf.Max(dots[4].anchoredPosition.x, rect.xMin+margin), Mathf.Min(dots[4].anchoredPosition.y, rect.yMax-margin));
            dots[6].anchoredPosition3D = new Vector2(Mathf.Min(dots[6].anchoredPosition.x, rect.xMax-margin), Mathf.Min(dots[6].anchoredPosition.y, rect.yMax-margin));
            // Midpoints are derived from the clamped corners here, never kept independently.
            dots[1].anchoredPosition3D = (dots[0].anchoredPosition + dots[2].anchoredPosition)/2;
            dots[3].anchoredPosition3D = (dots[2].anchoredPosition + dots[4].anchoredPosition)/2;
            dots[5].anchoredPosition3D = (dots[4].anchoredPosition + dots[6].anchoredPosition)/2;
            dots[7].anchoredPosition3D = (dots[6].anchoredPosition + dots[0].anchoredPosition)/2;
        }

        foreach (var dot in dots)
        {
            if (currentDot == dot)
            {
                dot.gameObject.GetComponent<Image>().color = Color.green;
            }
            else
            {
                dot.gameObject.GetComponent<Image>().color = Color.white;
            }
        }

        if (lines != null)
        {
            for (int nbLine = 0; nbLine < lines.Length; nbLine++)
            {
                // With four lines this draws the sides 0-2, 2-4, 4-6 and 6-0, each 6 wide.
                Utility.SetLine(lines[nbLine], dots[2 * nbLine], dots[(2 * nbLine + 2) % dots.Length], 6);
            }
        }
    }
    public override void Exit()
    {
    }

    /// <summary>
    /// Leaves for StateTakePhoto without writing any crop file; Update also routes the Cancel input
    /// here.
    /// </summary>
    public void OnClickBack()
    {
        StateMachine.SetState(typeof(StateTakePhoto));
    }

    public void OnClickCancel()
    {
        // Asks for confirmation, worded as an edit when the flow began in StateDetailMonster; on
        // yes, an edited monster's body is reset and reloaded before returning to that state.
        DYM_Dialog.Send(Local.Get(Scenario.instance.previousState == typeof(StateDetailMonster) ? "Cancel your edition?" : "Cancel your monster?"), DYM_Dialog.TYPE.YES_NO,
                 () =>
                 {
                     if (Scenario.instance.previousState == typeof(StateDetailMonster) && Scenario.instance.monster != null)
                     {
                         Scenario.instance.monster.body.Reset();
                         Scenario.instance.monster.Load();
                     }
                     // The previous state and monster are read here, before Clear is called on the
                     // Scenario.
                     StateMachine.SetState(Scenario.instance.previousState, Scenario.instance.monster);
                     Scenario.instance.Clear();
                 });
    }

    /// <summary>
    /// Turning square mode on snaps the frame to the rectangle spanned by corners 2 and 6: corner 4
    /// becomes (x2, y6) and corner 0 becomes (x6, y2), while 2 and 6 stay put. Turning it off
    /// leaves the dots as they are.
    /// </summary>
    public void OnClickSquare()
    {
        squareMode = !squareMode;
        if (squareMode)
        {
            int nb = 2;
            RectTransform dot = dots[nb];
            int sign = nb == 2 || nb == 6 ? 1 : -1;
            RectTransform otherCorner;
            otherCorner = dots[(nb + dots.Length + 2 * sign) % dots.Length];
            otherCorner.position = new Vector3(dot.position.x, otherCorner.position.y);
            otherCorner = dots[(nb + dots.Length - 2 * sign) % dots.Length];
            otherCorner.position = new Vector3(otherCorner.position.x, dot.position.y);

            nb = 6;
            dot = dots[nb];
            sign = nb == 2 || nb == 6 ? 1 : -1;
            otherCorner = dots[(nb + dots.Length + 2 * sign) % dots.Length];
            otherCorner.position = new Vector3(dot.position.x, otherCorner.position.y);
            otherCorner = dots[(nb + dots.Length - 2 * sign) % dots.Length];
            otherCorner.position = new Vector3(otherCorner.position.x, dot.position.y);

            UpdateCorner();
        }
    }

    /// <summary>
    /// Shows the loading indicator, then Invoke runs DoCrop after 0.5 s; DoCrop hides the indicator
    /// again on both success and failure.
    /// </summary>
    public void OnClickDoCrop()
    {
        Game.instance.loadingIndicator.SetActive(true);
        Invoke("DoCrop", 0.5f);
    }

    /// <summary>
    /// Resamples the quadrilateral under the corners into a square image, writes it to the cache
    /// directory and moves to StateMaskPhoto; any exception is logged and the flow goes to
    /// StateMenu instead.
    /// </summary>
    public void DoCrop()
    {
        try
        {
            var rect = new Rect(rawImage_sheet.rectTransform.offsetMin, rawImage_sheet.rectTransform.sizeDelta);
            // Corners become fractions of the display rect with y flipped so 0 is the top; for
            // example, in a rect from y −288 to 288, a corner at 288 gives 1 − 576/576 = 0.
            Vector2 CornerA = new Vector2((dots[0].anchoredPosition.x - rect.x) / rect.width, 1 - ((dots[0].anchoredPosition.y - rect.y) / rect.height));
            Vector2 CornerB = new Vector2((dots[2].anchoredPosition.x - rect.x) / rect.width, 1 - ((dots[2].anchoredPosition.y - rect.y) / rect.height));
            Vector2 CornerC = new Vector2((dots[4].anchoredPosition.x - rect.x) / rect.width, 1 - ((dots[4].anchoredPosition.y - rect.y) / rect.height));
            Vector2 CornerD = new Vector2((dots[6].anchoredPosition.x - rect.x) / rect.width, 1 - ((dots[6].anchoredPosition.y - rect.y) / rect.height));

            var pixels = texture2D.GetPixels32();
            float width = texture2D.width;
            float height = texture2D.height;

            Tutorial.instance.Use(Tutorial.TUTORIAL_TYPE.DO_CROP);

            // leftEdge runs from top-left down to bottom-left and rightEdge from top-right down to
            // bottom-right.
            Vector2 leftEdge = (CornerD - CornerA);
            Vector2 rightEdge = (CornerC - CornerB);
            // Intermediate resolution before the final downscale to CROPPER_SIZE.
            int nX = 1024;
            int nY = 1024;
            Color32[] crop = new Color32[nX * nY];

            for (int x = 0; x < nX; x++)
            {
                for (int y = 0; y < nY; y++)
                {
                    // Map x, y to a position in the original image
                    float valX = ((float)x / nX);
                    float valY = ((float)y / nY);

                    // valY slides along both side edges and valX interpolates between the two
                    // points, so output (0,0) samples corner A and (0.5,0.5) samples the middle of
                    // the two edge midpoints.
                    Vector2 leftPoint = valY * leftEdge + CornerA;
                    Vector2 rightPoint = valY * rightEdge + CornerB;

                    Vector2 samplePoint = (rightPoint - leftPoint) * valX + leftPoint;
                    int nPixelX = (int)(samplePoint.x * width);
                    // Texture rows count from the bottom, hence 1 − y; samples outside the source
                    // leave the default all-zero pixel, which is transparent black.
                    int nPixelY = (int)((1 - samplePoint.y) * height);
                    if (nPixelX >= 0 && nPixelY >= 0 && nPixelX < width && nPixelY < height)
                    {
                        // The output row is flipped as well, so y = 0, the frame's top edge, lands
                        // in the texture's top row.
                        crop[x + (nY - y - 1) * nX] = pixels[nPixelX + nPixelY * (int)width];
                    }
                }
            }

            // The loaded texture is reused as the 1024x1024 buffer, so the source image is
            // replaced from here on.
            texture2D.Resize(nX, nY);
            texture2D.SetPixels32(crop);
            texture2D.Apply();

            // Nearest-filter downscale to a 512x512 square.
            texture2D = TextureScale2.ResizeTexture(texture2D, TextureScale2.ImageFilterMode.Nearest, CROPPER_SIZE, CROPPER_SIZE);
            

            int last = filename.LastIndexOf('/');
            if (last >= 0)
                filename = filename.Substring(last + 1);

            
            // The output name is fixed, so each crop overwrites the previous file.
            Scenario.instance.filenameCropped = "cropped.png";
            BinaryWriter writer = new BinaryWriter(new FileStream(Data.cacheDirectory + Scenario.instance.filenameCropped, FileMode.Create));
            writer.Write(texture2D.EncodeToPNG());
            writer.Close();
            
            StateMachine.SetState(typeof(StateMaskPhoto));
        }
        catch (System.Exception e)
        {
            // Any failure, including the file write, abandons the flow to StateMenu.
            Debug.LogError("crop failed: "+e);
            StateMachine.SetState(typeof(StateMenu));
        }
        // Runs after both the success and the failure paths.
        Game.instance.loadingIndicator.SetActive(false);
    }

    /// <summary>
    /// Starts a quarter turn only when none is running: right gives -1, a clockwise turn about the
    /// view axis, and left gives +1.
    /// </summary>
    public void Rotate(bool right)
    {
        if(rotating == 0)
        {
            rotating = right ? -1 : 1;
            rotatingTime = Time.time;
        }
    }

    /// <summary>
    /// Each frame turns both images at 180 degrees per second and lerps their size by a factor of 2
    /// × elapsed time, which reaches 1 at 0.5 s. After 0.49 s the pixels themselves are rotated,
    /// the display is reset with swapped proportions and the frame is re-clamped.
    /// </summary>
    public void Rotating()
    {
        if (rotating != 0 && texture2D != null)
        {
            rawImage_sheet.transform.Rotate(Vector3.forward, Time.deltaTime * 180 * rotating);
            image_sheet.transform.Rotate(Vector3.forward, Time.deltaTime * 180 * rotating);

            // Orientation is read from the size before this frame's lerp overwrites it.
            bool vertical = rawImage_sheet.rectTransform.sizeDelta.x < rawImage_sheet.rectTransform.sizeDelta.y;
            if (vertical)
            {
                rawImage_sheet.rectTransform.sizeDelta = new Vector2(Mathf.Lerp(576, 768, 2 * (Time.time - rotatingTime)), Mathf.Lerp(768, 1024, 2 * (Time.time - rotatingTime)));
                image_sheet.rectTransform.sizeDelta = new Vector2(Mathf.Lerp(576, 768, 2 * (Time.time - rotatingTime)), Mathf.Lerp(768, 1024, 2 * (Time.time - rotatingTime)));
            }
            else
            {
                rawImage_sheet.rectTransform.sizeDelta = new Vector2(Mathf.Lerp(1024, 768, 2 * (Time.time - rotatingTime)), Mathf.Lerp(768, 576, 2 * (Time.time - rotatingTime)));
                image_sheet.rectTransform.sizeDelta = new Vector2(Mathf.Lerp(1024, 768, 2 * (Time.time - rotatingTime)), Mathf.Lerp(768, 576, 2 * (Time.time - rotatingTime)));
            }

            // Just under the half second that 180°/s needs for 90°.
            if (Time.time - rotatingTime > 0.49f)
            {
                var pixels = texture2D.GetPixels32();
                int width = texture2D.width;
                int height = texture2D.height;
                Color32[] matrix = new Color32[width * height];
                for (int x = 0; x < width; ++x)
                {
                    for (int y = 0; y < height; ++y)
                    {
                        // Counterclockwise moves source (x, y) to (height−1−y, x) in the new
                        // texture, whose width is the old height; clockwise moves it to (y,
                        // width−1−x).
                        if (rotating > 0)
                        {
                            matrix[x * height + height - y - 1] = pixels[x + y * width];
                        }
                        else
                        {
                            matrix[y + (width - x - 1) * height] = pixels[x + y * width];
                        }
                    }
                }

                rawImage_sheet.transform.localRotation = Quaternion.Euler(0, 0, 90 * rotating);
                image_sheet.transform.localRotation = Quaternion.Euler(0, 0, 90 * rotating);
                // The final size swaps the proportions: a landscape display becomes 576x768 and a
                // portrait one 1024x768.
                if (!vertical)
                {
                    rawImage_sheet.rectTransform.sizeDelta = new Vector2(576, 768);
                    image_sheet.rectTransform.sizeDelta = new Vector2(576, 768);
                }
                else
                {
                    rawImage_sheet.rectTransform.sizeDelta = new Vector2(1024, 768);
                    image_sheet.rectTransform.sizeDelta = new Vector2(1024, 768);
                }
                

                // Width and height are exchanged to match the rotated pixel array before it is
                // uploaded.
                texture2D.Resize(height, width);
                texture2D.SetPixels32(matrix);
                texture2D.Apply();

                // The rotation now lives in the pixels, so both transforms go back to identity.
                rawImage_sheet.transform.localRotation = Quaternion.identity;
                image_sheet.transform.localRotation = Quaternion.identity;
                rotating = 0;

                // Re-clamps the dots into the new display rect.
                UpdateCorner();
            }
        }
    }
}
