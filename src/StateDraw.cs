/*
 * Runs a pixel-painting screen for one body part of a monster. Init copies that part's texture, or
 * makes a blank white 512 by 512 sheet, and gives the copy to a RawImage. Update sends pointer
 * input each frame to the tool that the OnClick handlers last chose. The tools write pixels into
 * texture2D and set needChange, and FixedUpdate uploads them with a single Apply per tick. Each
 * stroke or shape first stores the whole pixel array in currentUndo, and Update moves that
 * snapshot onto the undo list once the pointer is up. A rectangular selection, shown as a dotted
 * outline on a second texture, limits drawing, pasting, filling, copying and clearing, and the
 * clipboard and both colours live in static fields that every StateDraw instance shares.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

public class StateDraw : StateProcess
{
    /// <summary>
    /// Pixel coordinates inside the texture, stored as 16-bit values; the int constructor casts, so
    /// anything outside the short range wraps instead of clamping.
    /// </summary>
    public struct Point
    {
        public short x;
        public short y;

        public Point(short aX, short aY)
        {
            x = aX;
            y = aY;
        }

        public Point(int aX, int aY)
        {
            x = (short)aX;
            y = (short)aY;
        }
    }

    /// <summary>
    /// Clipboard pixels in row-major order with bufferCopySizeX colours per row, read back as
    /// bufferCopy[i + j * bufferCopySizeX]; null until the first copy, which Update uses to hide
    /// the paste button.
    /// </summary>
    public static Color[] bufferCopy = null;
    public static short bufferCopySizeX = -1;
    public static short bufferCopySizeY = -1;

    /// <summary>
    /// A full copy of the sheet's pixels taken just before an edit, restored as a whole by
    /// OnClickUndo.
    /// </summary>
    private class UndoDesc
    {
        public Color[] buffer;
    }

    private const bool debug = false;
    /// <summary>
    /// Committed snapshots, oldest first; Update removes index 0 whenever the count passes 32, so
    /// at most 32 steps can be undone.
    /// </summary>
    private List<UndoDesc> undoList;
    /// <summary>
    /// Snapshot for the edit now under way; it stays out of undoList until Update sees the pointer
    /// released and no shape drag in progress.
    /// </summary>
    private UndoDesc currentUndo;

    public UnityEngine.UI.RawImage rawImage_sheet;
    public UnityEngine.UI.RawImage rawImage_selection;

    private Texture2D texture2D;
    private Texture2D texture2DSelection;

    public GameObject gameObject_buttonUndo;
    public GameObject gameObject_zoomIn;
    public GameObject gameObject_zoomOut;

    public RectTransform rectTransform_brush;
    /// <summary>
    /// Init turns these into screen rectangles once, so a press inside one of them is ignored by
    /// ExcludePointClic even when it lies over the sheet.
    /// </summary>
    public RectTransform[] gameObjects_exclude; // canvas RectTransform
    private Rect[] gameObjects_excludeRect; // Rect
    private Rect gameObjects_slideExcludeRect;

    /// <summary>
    /// Scratch pixel array shared by several methods: Init fills it with the sheet's pixels,
    /// ClearSelection then overwrites it with transparent pixels for the overlay, and the clear
    /// handlers reuse it before calling SetPixels.
    /// </summary>
    private Color[] buffer;

    private DYM_Monster monster;
    private DYM_Member member;
    private int width;
    private int height;
    /// <summary>
    /// Brush half-extent in texture pixels: a filled stamp covers x0 - size up to x0 + size - 1, so
    /// the default 4 gives an 8 by 8 square.
    /// </summary>
    private int size = 4;
    /// <summary>
    /// beginLine makes the first segment of a stroke start with a filled square; prev_x == -1 means
    /// no earlier point, so the next sample only records a position. In zoom mode prev_x and prev_y
    /// hold screen coordinates instead.
    /// </summary>
    private bool beginLine = true;
    private int prev_x = -1; // previous pixel 
    private int prev_y = -1;

    public RectTransform sheet;
    /// <summary>
    /// Screen rectangle of the sheet. Every screen-to-pixel conversion divides by it, so it is
    /// measured again after each zoom, pan or Remap.
    /// </summary>
    private Rect rectMove;
    private Rect rectScreen;

    public Text textSlider; // current size of brush
    public Slider sizeSlider;
    public GameObject sliderDialog;
    public Image buttonColor0;
    public Image buttonColor1;
    public Transform buttonPaint;
    public Transform buttonDraw;
    public Transform buttonMove;
    public Transform buttonSelection;
    public Transform buttonRectangle;
    public Transform buttonCircle;
    public Transform buttonClear;
    public Transform buttonEraser;
    public Transform buttonPipette;
    public Transform buttonCopy;
    public Transform buttonPaste;
    public Transform selectionColor;
    public Transform selectionAction;
    public DialogColorPicker dialogColorPicker;

    /// <summary>
    /// The eraser writes fully transparent white, so erasing clears alpha rather than painting
    /// white. PaintBucket also compares pixels with this property, so a fill stops at pixels that
    /// already match the current colour.
    /// </summary>
    private Color color
    {
        get
        {
            if (action == ACTION.ERASER)
            {
                return new Color(1.0f, 1.0f, 1.0f, 0.0f);
            }
            return currentSelectedColor == 0 ? color0 : color1;
        }
    }
    /// <summary>
    /// Set when pixels changed without an Apply; FixedUpdate uploads the texture and clears the
    /// flag, so many SetPixel calls cost one upload per tick.
    /// </summary>
    private bool needChange;
    private bool needChangeSelection;
    private string filename;

    /// <summary>
    /// Largest PW_Color.DistanceSqrt from the seed colour that still lets the flood fill spread.
    /// </summary>
    public float threshold = 0.1f;

    /// <summary>
    /// Pinch distance from the last frame; -1 means no pinch is tracked, so the first two-finger
    /// frame only records a distance and does not scale.
    /// </summary>
    float previousDistance;

    private enum ACTION
    {
        DRAW,
        RECTANGLE,
        CIRCLE,
        PAINT_BUCKET,
        ZOOM,
        SELECTION,
        PIPETTE,
        ERASER,
        PASTE
    }
    private ACTION action;
    /// <summary>
    /// True while a rectangle or circle drag is live; it keeps Update from committing currentUndo
    /// mid-drag and lets a release outside the sheet still reach the shape tool.
    /// </summary>
    private bool actionInProgress;
    private Point startPositionAction;
    private Point endPositionAction;

    /// <summary>
    /// selection says whether a selection rectangle limits edits. The temp corners are the raw
    /// press and drag points, and startSelection and endSelection are their per-axis minimum and
    /// maximum, recomputed by UpdateSelection.
    /// </summary>
    private bool selection;
    private Point startSelection;
    private Point endSelection;
    private Point tempStartSelection;
    private Point tempEndSelection;

    /// <summary>
    /// Static, so the chosen palette slot and both colours carry over between visits to this state.
    /// </summary>
    public static int currentSelectedColor = 0; // 0 or 1
    public static Color color0 = Color.green;
    public static Color color1 = Color.white;

    /// <summary>
    /// Sets up the editor from Scenario.instance.monster and the member type passed in extra, and
    /// returns to StateMenu if either is missing or out of range. Arms and legs get a 900 by 450
    /// sheet and body and head get 900 by 900. The member's texture is copied into a new RGBA32
    /// texture, so strokes change only the copy until Save writes a PNG. The method then resets
    /// zoom, undo, slider and dialogs, and sets the PNG path to the monster's cache folder, named
    /// after the member type.
    /// </summary>
    public override void Init()
    {
        monster = Scenario.instance.monster;
        if (monster == null)
        {
            Debug.LogError("null param DYM_Monster");
            StateMachine.SetState(typeof(StateMenu));
            return;
        }
        MEMBERS_TYPE type = (MEMBERS_TYPE)extra;

        if (type >= MEMBERS_TYPE.MAX)
        {
            Debug.LogError("null param MEMBER_TYPE");
            StateMachine.SetState(typeof(StateMenu));
            return;
        }

        switch (type)
        {
            case MEMBERS_TYPE.BODY: sheet.sizeDelta = new Vector2(900, 900); break;
            case MEMBERS_TYPE.ARMS: sheet.sizeDelta = new Vector2(900, 450); break;
            case MEMBERS_TYPE.LEGS: sheet.sizeDelta = new Vector2(900, 450); break;
            case MEMBERS_TYPE.HEAD: sheet.sizeDelta = new Vector2(900, 900); break;
        }

        member = monster.body.FindMember(type);
        if (member == null)
        {
            Debug.LogError("Cannot find DYM_Member");
            StateMachine.SetState(typeof(StateMenu));
            return;
        }
        // i counts only non-null entries, so when some are null the last slots keep a zero-size
        // Rect, which Contains never matches.
        gameObjects_excludeRect = new Rect[gameObjects_exclude.Length];
        int i = 0;
        foreach (var excludeTransform in gameObjects_exclude)
        {
            if (excludeTransform == null)
            {
                continue;
            }
            gameObjects_excludeRect[i++] = Utility.GetScreenRect(excludeTransform);
        }
        // Measured once here; ExcludePointClic checks it only while the slider dialog is open.
        gameObjects_slideExcludeRect = Utility.GetScreenRect(sliderDialog.GetComponent<RectTransform>());
        if (!Directory.Exists(Data.cacheDirectory + monster.id))
        {
            Directory.CreateDirectory(Data.cacheDirectory + monster.id);
        }
        filename = Data.cacheDirectory + monster.id + "/" + type.ToString() + ".png";
		// The source texture is copied rather than edited in place, so closing without Compute
		// leaves the member's texture as it was.
		texture2D = member.GetTexture ();
		if (texture2D != null) {
			Texture2D texture2dCopy = new Texture2D (texture2D.width, texture2D.height, TextureFormat.RGBA32, false);
			texture2dCopy.SetPixels (texture2D.GetPixels ());
			texture2dCopy.Apply ();
			texture2D = texture2dCopy;
			width = texture2D.width;
			height = texture2D.height;
			buffer = texture2D.GetPixels ();
		}
		else {
			// With no texture to copy, the sheet is an opaque white 512 by 512 texture.
			texture2D = new Texture2D (512, 512);
			width = 512;
			height = 512;
			buffer = new Color[width * height];
			for (int j = 0; j < width * height; j++) {
				buffer [j] = Color.white;
			}
			texture2D.SetPixels (buffer);
			texture2D.Apply ();
		}
        // Overlay for the dotted selection outline, the same size as the sheet so pixel
        // coordinates match. ClearSelection fills it through the shared buffer, so after this call
        // buffer holds transparent pixels, not the sheet.
        texture2DSelection = new Texture2D(texture2D.width, texture2D.height, TextureFormat.RGBA32, false);
        ClearSelection();

        rawImage_sheet.texture = texture2D;
        rawImage_selection.texture = texture2DSelection;
        gameObject_zoomIn.SetActive(false);
        gameObject_zoomOut.SetActive(false);
        // The sheet must be scaled and placed before rectMove is measured, because all later pixel
        // mapping uses that rectangle.
        sheet.transform.localScale = Vector3.one;
        sheet.transform.localPosition = Vector3.up * 200;
        rectMove = Utility.GetScreenRect(sheet.GetComponent<RectTransform>());
        rectScreen = Utility.GetScreenRect(GetComponent<RectTransform>());
        undoList = new List<UndoDesc>();
        currentUndo = null;
        sizeSlider.value = size;
        textSlider.text = size.ToString();
        sliderDialog.SetActive(false);
        dialogColorPicker.gameObject.SetActive(false);
        Refresh();
    }

    /// <summary>
    /// Runs once per frame. It commits finished undo snapshots, shows or hides the undo and paste
    /// buttons, and then passes pointer input to the active tool. The early return below also keeps
    /// shape tools from seeing a release that happens outside the sheet unless a drag is active.
    /// </summary>
    public void Update()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            OnClickClose();
        }

        // A press, drag and release becomes a single undo step: the snapshot is taken when the
        // press starts and is committed only once nothing is held and no shape drag is open.
        if (currentUndo != null && !actionInProgress && !InputInterface.Clic())
        {
            undoList.Add(currentUndo);
            currentUndo = null;
            // Example: adding the 33rd entry removes the oldest, so the list holds 32 again.
            if (undoList.Count > 32)
            {
                undoList.RemoveAt(0);
            }
        }

        gameObject_buttonUndo.SetActive(undoList.Count > 0);
        // The paste button stays hidden until something has been copied, and bufferCopy is never
        // set back to null.
        if (bufferCopy == null)
        {
            buttonPaste.gameObject.SetActive(false);
        }
        else
        {
            buttonPaste.gameObject.SetActive(true);
        }
        Vector2 position = InputInterface.position();

        // Outside the sheet, stroke state is reset so the next stroke does not join the last
        // point, and no tool runs, except to finish a shape drag released there. As a result,
        // zoom and pan can only start with the pointer over the sheet.
        if (!rectMove.Contains(position) && (InputInterface.Clic() || !actionInProgress))
        {
            beginLine = true;
            prev_x = -1;
            return;
        }
        // ERASER goes through UpdateDraw, because the color property returns transparent pixels
        // while that tool is active.
        switch (action)
        {
            case ACTION.DRAW:
                UpdateDraw();
                break;
            case ACTION.RECTANGLE:
                UpdateRectangle();
                break;
            case ACTION.CIRCLE:
                UpdateCircle();
                break;
            case ACTION.PAINT_BUCKET:
                UpdatePaintBucket();
                break;
            case ACTION.ZOOM:
                UpdateZoom();
                break;
            case ACTION.SELECTION:
                UpdateSelection();
                break;
            case ACTION.PIPETTE:
                UpdatePipette();
                break;
            case ACTION.ERASER:
                UpdateDraw();
                break;
            case ACTION.PASTE:
                UpdatePaste();
                break;
        }
        // Leaving zoom mode clears pinch tracking and hides the zoom buttons every frame; Refresh
        // shows them again when ZOOM is chosen.
        if (action != ACTION.ZOOM)
        {
            previousDistance = -1.0f;
            gameObject_zoomIn.SetActive(false);
            gameObject_zoomOut.SetActive(false);
        }
    }

    /// <summary>
    /// Freehand stroke: on the first frame of a press it takes an undo snapshot and only records
    /// the point. On each later frame it draws a segment from the new point back to the previous
    /// one. Screen positions map to pixels through rectMove, for example with rectMove.x = 100,
    /// width 900 and a 512-wide texture, pointer x 550 gives (450 / 900) * 512 = 256.
    /// </summary>
    private void UpdateDraw()
    {
        if (InputInterface.Clic() && !ExcludePointClic())
        {
            if (InputInterface.ClicDown())
            {
                currentUndo = new UndoDesc();
                currentUndo.buffer = texture2D.GetPixels();
            }

            Vector3 localMousePosition = InputInterface.position();
            rectTransform_brush.position = localMousePosition;
            // The brush marker is scaled by size / 10, so size 4 shows it at 0.4 of its authored
            // size.
            rectTransform_brush.localScale = new Vector3(size / 10.0f, size / 10.0f, 1.0f);
            Vector2 pixelUV;
            pixelUV.x = (localMousePosition.x - rectMove.x) / rectMove.width * texture2D.width;
            pixelUV.y = (localMousePosition.y - rectMove.y) / rectMove.height * texture2D.height;
            int x = (int)pixelUV.x;
            int y = (int)pixelUV.y;
            if (prev_x != -1)
            {
                // The current point is x0 and the previous point is x1; DrawLine stops one pixel
                // short of x1, and that point was already stamped on the frame before.
                DrawLine(texture2D, x, y, prev_x, prev_y, beginLine, false);
                needChange = true;
                beginLine = false;
            }
            prev_x = x;
            prev_y = y;
        }
        else
        {
            // On release the marker is moved off screen and stroke tracking is reset, so the next
            // press does not link to this stroke.
            rectTransform_brush.position = new Vector3(-100, 0, 0);
            beginLine = true;
            prev_x = -1;
        }
    }

    /// <summary>
    /// Stamps the clipboard centred on the pointer on every frame after the first of a press, so
    /// dragging leaves repeated copies. Example: a 40 by 20 clipboard with the pointer on pixel
    /// (100, 50) gives the corner x0 = 80, y0 = 40. Each pixel is checked against the texture
    /// bounds and the selection, and pixels with alpha 0.5 or less are skipped, so transparent
    /// parts of the copy leave the sheet unchanged.
    /// </summary>
    private void UpdatePaste()
    {
        if (InputInterface.Clic() && !ExcludePointClic())
        {
            if (InputInterface.ClicDown())
            {
                currentUndo = new UndoDesc();
                currentUndo.buffer = texture2D.GetPixels();
            }

            Vector3 localMousePosition = InputInterface.position();
            Vector2 pixelUV;
            pixelUV.x = (localMousePosition.x - rectMove.x) / rectMove.width * texture2D.width;
            pixelUV.y = (localMousePosition.y - rectMove.y) / rectMove.height * texture2D.height;
            int x0 = (int)pixelUV.x - bufferCopySizeX / 2;
            int y0 = (int)pixelUV.y - bufferCopySizeY / 2;
            if (prev_x != -1)
            {
                for (int i=0; i<bufferCopySizeX; i++)
                {
                    for (int j = 0; j < bufferCopySizeY; j++)
                    {
                        int xx = x0 + i;
                        int yy = y0 + j;
                        if (xx >= 0 && xx < width && yy >= 0 && yy < height && IsInSelection(xx, yy))
                        {
                            Color c = bufferCopy[i + j * bufferCopySizeX];
                            if (c.a > 0.5f)
                            {
                                texture2D.SetPixel(xx, yy, c);
                            }
                        }
                    }
                }
                needChange = true;
                beginLine = false;
            }
            prev_x = x0;
            prev_y = y0;
        }
        else
        {
            rectTransform_brush.position = new Vector3(-100, 0, 0);
            beginLine = true;
            prev_x = -1;
        }
    }

    /// <summary>
    /// Rubber-band rectangle. The first frame of a drag stores the undo snapshot and the anchor.
    /// Whenever the pointer reaches a new pixel, the snapshot is restored and the rectangle is
    /// drawn again, so earlier previews vanish, and Apply runs at once for live feedback. On
    /// release the final shape is drawn over the restored snapshot and uploaded by FixedUpdate.
    /// </summary>
    private void UpdateRectangle()
    {
        if (InputInterface.Clic() && !ExcludePointClic())
        {
            Vector3 localMousePosition = InputInterface.position();
            Point localMousePositionInTexture;
            localMousePositionInTexture.x = (short)((localMousePosition.x - rectMove.x) / rectMove.width * texture2D.width);
            localMousePositionInTexture.y = (short)((localMousePosition.y - rectMove.y) / rectMove.height * texture2D.height);

            if (currentUndo == null)
            {
                currentUndo = new UndoDesc();
                currentUndo.buffer = texture2D.GetPixels();
                startPositionAction = localMousePositionInTexture;
            }

            if (endPositionAction.x != localMousePositionInTexture.x || endPositionAction.y != localMousePositionInTexture.y)
            {
                endPositionAction = localMousePositionInTexture;
                texture2D.SetPixels(currentUndo.buffer);
                DrawRectangle(texture2D, startPositionAction, endPositionAction, false);
                texture2D.Apply();
                needChange = false;
            }
            actionInProgress = true;
        }
        else if (actionInProgress)
        {
            texture2D.SetPixels(currentUndo.buffer);
            DrawRectangle(texture2D, startPositionAction, endPositionAction, false);
            needChange = true;
            actionInProgress = false;
        }
    }

    /// <summary>
    /// Draws the four edges in order, each with fill true, so every corner gets a filled square.
    /// The dotted form draws in black with size 2 and is used for the selection outline on the
    /// overlay.
    /// </summary>
    private void DrawRectangle(Texture2D texture, Point startPositionAction, Point endPositionAction, bool dotted)
    {
        DrawLine(texture, startPositionAction.x, startPositionAction.y, endPositionAction.x, startPositionAction.y, true, dotted);
        DrawLine(texture, endPositionAction.x, startPositionAction.y, endPositionAction.x, endPositionAction.y, true, dotted);
        DrawLine(texture, endPositionAction.x, endPositionAction.y, startPositionAction.x, endPositionAction.y, true, dotted);
        DrawLine(texture, startPositionAction.x, endPositionAction.y, startPositionAction.x, startPositionAction.y, true, dotted);
    }

    /// <summary>
    /// Same drag, preview and release flow as UpdateRectangle, but the anchor is the circle's
    /// centre and the pointer sets the radius.
    /// </summary>
    private void UpdateCircle()
    {
        if (InputInterface.Clic() && !ExcludePointClic())
        {
            Vector3 localMousePosition = InputInterface.position();
            Point localMousePositionInTexture;
            localMousePositionInTexture.x = (short)((localMousePosition.x - rectMove.x) / rectMove.width * texture2D.width);
            localMousePositionInTexture.y = (short)((localMousePosition.y - rectMove.y) / rectMove.height * texture2D.height);

            if (currentUndo == null)
            {
                currentUndo = new UndoDesc();
                currentUndo.buffer = texture2D.GetPixels();
                startPositionAction = localMousePositionInTexture;
            }

            if (endPositionAction.x != localMousePositionInTexture.x || endPositionAction.y != localMousePositionInTexture.y)
            {
                endPositionAction = localMousePositionInTexture;
                texture2D.SetPixels(currentUndo.buffer);
                DrawCircle(texture2D, startPositionAction, endPositionAction);
                texture2D.Apply();
                needChange = false;
            }
            actionInProgress = true;
        }
        else if (actionInProgress)
        {
            texture2D.SetPixels(currentUndo.buffer);
            DrawCircle(texture2D, startPositionAction, endPositionAction);
            needChange = true;
            actionInProgress = false;
        }
    }

    /// <summary>
    /// Wipes the overlay to transparent through the shared buffer and leaves the upload to
    /// FixedUpdate. FixedUpdate calls this on every tick while a selection exists, which is 262144
    /// pixel writes per tick on a 512 by 512 sheet.
    /// </summary>
    private void ClearSelection()
    {
        for (int i = 0; i < width * height; i++)
        {
            buffer[i] = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }
        texture2DSelection.SetPixels(buffer);
        needChangeSelection = true;
    }

    /// <summary>
    /// The radius is the straight distance from centre to pointer, for example centre (100, 100)
    /// and pointer (103, 104) give 5. The loop steps the angle from 0 to just under a full turn by
    /// a fixed increment and joins each point to the next with a filled-start line; the last chord
    /// reaches past the full turn, which closes the ring.
    /// </summary>
    private void DrawCircle(Texture2D texture, Point startPositionAction, Point endPositionAction)
    {
        float radius = Mathf.Sqrt((startPositionAction.x - endPositionAction.x) * (startPositionAction.x - endPositionAction.x) +
            (startPositionAction.y - endPositionAction.y) * (startPositionAction.y - endPositionAction.y));
        for (float i = 0.0f; i < Mathf.PI * 2.0f; i += 0.056099871053f)
        {
            Vector2 pointA = new Vector2(startPositionAction.x + radius * Mathf.Cos(i), startPositionAction.y + radius * Mathf.Sin(i));
            Vector2 pointB = new Vector2(startPositionAction.x + radius * Mathf.Cos(i + 0.056099871053f), startPositionAction.y + radius * Mathf.Sin(i + 0.056099871053f));

            DrawLine(texture, (int)pointA.x, (int)pointA.y, (int)pointB.x, (int)pointB.y, true, false);
        }
    }

    /// <summary>
    /// The press frame sets the anchor and turns the selection on, and each held frame moves the
    /// far corner. On release a drag shorter than 2 pixels on either axis cancels it: press (10,
    /// 10), release (11, 50) gives dx = 1, so the selection is dropped. The min/max corners are
    /// recomputed on every call, even when idle.
    /// </summary>
    private void UpdateSelection()
    {
        if (InputInterface.Clic() && !ExcludePointClic())
        {
            Vector3 localMousePosition = InputInterface.position();
            Point localMousePositionInTexture;
            localMousePositionInTexture.x = (short)((localMousePosition.x - rectMove.x) / rectMove.width * texture2D.width);
            localMousePositionInTexture.y = (short)((localMousePosition.y - rectMove.y) / rectMove.height * texture2D.height);
            if (InputInterface.ClicDown())
            {
                tempStartSelection = localMousePositionInTexture;
                selection = true;
            }
            tempEndSelection = localMousePositionInTexture;
        }
        else
        {
            if (selection)
            {
                if (Mathf.Abs(tempStartSelection.x - tempEndSelection.x) < 2 || Mathf.Abs(tempStartSelection.y - tempEndSelection.y) < 2)
                {
                    selection = false;
                }
            }
        }

        startSelection.x = (short)Mathf.Min(tempStartSelection.x, tempEndSelection.x);
        startSelection.y = (short)Mathf.Min(tempStartSelection.y, tempEndSelection.y);
        endSelection.x = (short)Mathf.Max(tempStartSelection.x, tempEndSelection.x);
        endSelection.y = (short)Mathf.Max(tempStartSelection.y, tempEndSelection.y);
    }

    /// <summary>
    /// Fills only on the press frame, so each click makes one undo snapshot and one fill.
    /// </summary>
    private void UpdatePaintBucket()
    {
        if (InputInterface.ClicDown())
        {
            if (ExcludePointClic())
            {
                return;
            }
            currentUndo = new UndoDesc();
            currentUndo.buffer = texture2D.GetPixels();

            Vector3 localMousePosition = InputInterface.position();
            Vector2 pixelUV;
            pixelUV.x = (localMousePosition.x - rectMove.x) / rectMove.width * texture2D.width;
            pixelUV.y = (localMousePosition.y - rectMove.y) / rectMove.height * texture2D.height;

            PaintBucket((int)pixelUV.x, (int)pixelUV.y);
            needChange = true;
        }
    }

    /// <summary>
    /// Samples the pixel under the pointer and writes it into the active palette slot through
    /// ApplyColor. Unity's GetPixels is row-major from the bottom-left, so the index is x + y *
    /// width.
    /// </summary>
    private void UpdatePipette()
    {
        if (InputInterface.ClicDown())
        {
            if (ExcludePointClic())
            {
                return;
            }
            Vector3 localMousePosition = InputInterface.position();
            Vector2 pixelUV;
            pixelUV.x = (localMousePosition.x - rectMove.x) / rectMove.width * texture2D.width;
            pixelUV.y = (localMousePosition.y - rectMove.y) / rectMove.height * texture2D.height;

            // This reads the whole texture's pixel array to fetch one colour.
            Color current = texture2D.GetPixels()[(int)pixelUV.x + (int)pixelUV.y * width];

            ApplyColor(current);
        }
    }

    /// <summary>
    /// Handles pinch zoom and one-pointer panning. A pinch scales by the ratio of finger distances,
    /// for example 200 then 220 multiplies the scale by 1.1, clamped to 1 through 8. Going below 1
    /// resets the scale and centres the sheet. A held pointer pans by the world-space difference
    /// between its previous and current screen positions, and prev_x only marks that an earlier
    /// frame exists.
    /// </summary>
    private void UpdateZoom()
    {
        gameObject_zoomOut.SetActive(sheet.transform.localScale.x > 1.0f);
        gameObject_zoomIn.SetActive(sheet.transform.localScale.x < 8.0f);
        if (InputInterface.touchCount() == 2)
        {
            float d = InputInterface.DistanceTwoPoints();
            if (d > 0.0f)
            {
                if (previousDistance > 0.0f)
                {
                    sheet.transform.localScale *= (d / previousDistance);
                    rectMove = Utility.GetScreenRect(sheet.GetComponent<RectTransform>());
                    Remap();
                }
                if (sheet.transform.localScale.x < 1.0f)
                {
                    sheet.transform.localScale = Vector3.one;
                    sheet.transform.localPosition = Vector3.zero;
                    rectMove = Utility.GetScreenRect(sheet);
                    Remap();
                }
                if (sheet.transform.localScale.x > 8.0f)
                {
                    sheet.transform.localScale = Vector3.one * 8.0f;
                    rectMove = Utility.GetScreenRect(sheet);
                    Remap();
                }
                previousDistance = d;
            }
            else
            {
                previousDistance = -1.0f;
            }
        }
        else
        {
            previousDistance = -1.0f;
        }
        if (InputInterface.Clic())
        {
            if (prev_x != -1)
            {
                Vector3 previousWorldPosition = Game.instance.myCamera.ScreenToWorldPoint(InputInterface.position() - InputInterface.deltaPosition());
                Vector3 worldPosition = Game.instance.myCamera.ScreenToWorldPoint(InputInterface.position());
                Vector3 delta = previousWorldPosition - worldPosition;
                sheet.transform.Translate(-delta);
                rectMove = Utility.GetScreenRect(sheet);
                Remap();
            }
            prev_x = (int)InputInterface.position().x;
            prev_y = (int)InputInterface.position().y;
        }
        else
        {
            beginLine = true;
            prev_x = -1;
        }
    }

    /// <summary>
    /// Keeps the zoomed sheet from leaving a horizontal gap. If the sheet is narrower than the
    /// screen it snaps back to its default local position. Otherwise, when one side edge has moved
    /// inside the screen, the sheet is moved toward that edge by the gap divided by 190, and only
    /// one side is corrected per call. rectMove is measured again at the end because later pixel
    /// mapping depends on it.
    /// </summary>
    public void Remap()
    {
        if (rectMove.width < rectScreen.width)
        {
            sheet.transform.localPosition = new Vector3(0, 200, sheet.transform.localPosition.z);
            rectMove = Utility.GetScreenRect(sheet);
            return;
        }
        Vector2 d = Vector2.zero;
        if (rectMove.xMin > rectScreen.xMin)
        {
            d.x -= ((rectMove.xMin - rectScreen.xMin) / 190.0f);
        }
        else if (rectMove.xMax < rectScreen.xMax)
        {
            d.x += ((rectScreen.xMax - rectMove.xMax) / 190.0f);
        }
        sheet.Translate(d);
        rectMove = Utility.GetScreenRect(sheet);
    }

    /// <summary>
    /// True means the press must be ignored: it is off this state's rectangle, over one of the
    /// excluded UI rectangles, over the open slider dialog, or anywhere at all while the colour
    /// picker is open.
    /// </summary>
    private bool ExcludePointClic()
    {
        if (!rectScreen.Contains(InputInterface.position()))
        {
            return true;
        }
        foreach (var excludeRect in gameObjects_excludeRect)
        {
            if (excludeRect.Contains(InputInterface.position()))
            {
                return true;
            }
        }
        if (sliderDialog.activeInHierarchy && gameObjects_slideExcludeRect.Contains(InputInterface.position()))
        {
            return true;
        }
        if (dialogColorPicker.gameObject.activeInHierarchy)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stamps one brush square centred on (x0, y0), clipped to the texture and the selection. With
    /// fill it paints the half-open square, for example x0 = 10 and size 4 cover x 6 to 13. Without
    /// fill it paints only the outline: the top and bottom rows over the half-open x range, plus
    /// the left and right columns over the closed y range. As a line steps one pixel at a time,
    /// these outlines overlap into a solid band.
    /// </summary>
    private void DrawPointInLine(Texture2D texture, int x0, int y0, Color color, bool fill, int sizeX, int sizeY)
    {
        if (fill)
        {
            for (int x = Mathf.Max(0, x0 - sizeX); x < Mathf.Min(texture.width, x0 + sizeX); x++)
            {
                for (int y = Mathf.Max(0, y0 - sizeY); y < Mathf.Min(texture.height, y0 + sizeY); y++)
                {
                    if (IsInSelection(x, y))
                    {
                        texture.SetPixel(x, y, color);
                    }
                }
            }
        }
        else
        {
            for (int x = Mathf.Max(0, x0 - sizeX); x < Mathf.Min(texture.width, x0 + sizeX); x++)
            {
                if (y0 - sizeY >= 0 && y0 - sizeY < texture.height && IsInSelection(x, y0 - sizeY))
                {
                    texture.SetPixel(x, y0 - sizeY, color);
                }
                if (y0 + sizeY >= 0 && y0 + sizeY < texture.height && IsInSelection(x, y0 + sizeY))
                {
                    texture.SetPixel(x, y0 + sizeY, color);
                }
            }
            for (int y = Mathf.Max(0, y0 - sizeY); y < Mathf.Min(texture.height, y0 + sizeY + 1); y++)
            {
                if (x0 - sizeX >= 0 && x0 - sizeX < texture.width && IsInSelection(x0 - sizeX, y))
                {
                    texture.SetPixel(x0 - sizeX, y, color);
                }
                if (x0 + sizeX >= 0 && x0 + sizeX < texture.width && IsInSelection(x0 + sizeX, y))
                {
                    texture.SetPixel(x0 + sizeX, y, color);
                }
            }

        }
    }

    /// <summary>
    /// Integer Bresenham walk on doubled deltas from (x0, y0) toward (x1, y1) along the longer
    /// axis; it stops when within one pixel of the end, so (x1, y1) is not stamped. Example: (0, 0)
    /// to (6, 2) gives dx = 12, dy = 4 and a starting error of -2, and stamps (1,0), (2,1), (3,1),
    /// (4,1) and (5,2). The start point uses the fill flag, and later points use outline stamps.
    /// </summary>
    private void DrawLine(Texture2D texture, int x0, int y0, int x1, int y1, bool fill, bool dotted)
    {
        int dx, dy;
        int incx, incy;
        float traceerreur;

        dy = y1 - y0;
        dx = x1 - x0;

        if (dy < 0) { dy = -dy; incy = -1; }
        else incy = 1;

        if (dx < 0) { dx = -dx; incx = -1; }
        else incx = 1;

        dy <<= 1;
        dx <<= 1;

        traceerreur = 0;

        int sizeUsedForDraw = dotted ? 2 : size;
        Color colorUsedForDraw = dotted ? Color.black : color;
        DrawPointInLine(texture, x0, y0, colorUsedForDraw, fill, sizeUsedForDraw, sizeUsedForDraw);

        if (dx > dy)
        {
            traceerreur = dy - (dx >> 1);
            while (Mathf.Abs(x0 - x1) > 1)
            {
                if (traceerreur >= 0)
                { y0 += incy; traceerreur -= dx; }
                x0 += incx; traceerreur += dy;
                if (dotted)
                {
                    // Dashes move with time: at Time.time 0, coordinates 0 to 16 are drawn and 17
                    // to 31 are skipped, and the pattern moves 16 pixels per second, which
                    // animates the selection outline.
                    if ((x0 + 16.0f * Time.time) % 32 > 16)
                    {
                        continue;
                    }
                }
                DrawPointInLine(texture, x0, y0, colorUsedForDraw, false, sizeUsedForDraw, sizeUsedForDraw);
            }
        }
        else
        {
            traceerreur = dx - (dy >> 1);
            while (Mathf.Abs(y0 - y1) > 1)
            {
                if (traceerreur >= 0)
                { x0 += incx; traceerreur -= dy; }
                y0 += incy; traceerreur += dx;
                if (dotted)
                {
                    if ((y0 + 16.0f * Time.time) % 32 > 16)
                    {
                        continue;
                    }
                }
                DrawPointInLine(texture, x0, y0, colorUsedForDraw, false, sizeUsedForDraw, sizeUsedForDraw);
            }
        }
    }

    /// <summary>
    /// Orders HSV vectors by v minus s, ascending. The difference is scaled by 1000 and truncated
    /// to int, so scores that differ by less than 0.001 compare as equal.
    /// </summary>
    public class CompareColorZ : IComparer<Vector3>
    {
        public int Compare(Vector3 x, Vector3 y)
        {
            return (int)((x.z - x.y) * 1000.0f - (y.z - y.y) * 1000.0f);
        }
    }


    /// <summary>
    /// Flood fill on a local pixel copy. With a selection it works on the selection's
    /// sub-rectangle, whose size is end minus start, using coordinates relative to its corner:
    /// start (10, 20), end (60, 50) and a click on (15, 25) give a 50 by 30 buffer and seed (5, 5).
    /// Each dequeued point fills right and then left along its row until a pixel differs from the
    /// seed by more than threshold or already has the fill colour, and queues matching pixels above
    /// and below.
    /// </summary>
    private void PaintBucket(int aX, int aY)
    {
        if (aX < 0 || aY < 0 || aX >= width || aY >= height)
        {
            return;
        }

        int sizeX = width;
        int sizeY = height;
        Color[] buffer;
        if (selection)
        {
            sizeX = endSelection.x - startSelection.x;
            sizeY = endSelection.y - startSelection.y;
            buffer = texture2D.GetPixels(startSelection.x, startSelection.y, sizeX, sizeY);
            aX -= startSelection.x;
            aY -= startSelection.y;
        }
        else
        {
            buffer = texture2D.GetPixels();
        }

        // Bounds check on each axis. In selection mode aX and aY are relative to the selection
        // corner, so a click beside the selection falls outside 0..sizeX or 0..sizeY and fills
        // nothing.
        if (aX < 0 || aY < 0 || aX >= sizeX || aY >= sizeY)
        {
            return;
        }
        // If the seed already has the fill colour, the first check breaks at once and nothing
        // changes.
        Color seedColor = buffer[aX + aY * sizeX];
        Queue<Point> pixels = new Queue<Point>();
        pixels.Enqueue(new Point(aX, aY));
        while (pixels.Count > 0)
        {
            Point point = pixels.Dequeue();
            for (int xRight = point.x; xRight < sizeX; xRight++)
            {
                Color color_ = buffer[xRight + point.y * sizeX];
                // Stopping at pixels that already have the fill colour ends the spread: filled
                // pixels are never filled or queued again, and a point queued twice stops as soon
                // as it is taken out.
                if (PW_Color.DistanceSqrt(color_, seedColor) > threshold || color_ == this.color)
                    break;
                else
                    buffer[xRight + point.y * sizeX] = this.color;

                if (point.y + 1 < sizeY)
                {
                    color_ = buffer[xRight + point.y * sizeX + sizeX];
                    if (PW_Color.DistanceSqrt(color_, seedColor) < threshold && color_ != this.color)
                        pixels.Enqueue(new Point(xRight, point.y + 1));
                }

                if (point.y - 1 >= 0)
                {
                    color_ = buffer[xRight + point.y * sizeX - sizeX];
                    if (PW_Color.DistanceSqrt(color_, seedColor) < threshold && color_ != this.color)
                        pixels.Enqueue(new Point(xRight, point.y - 1));
                }
            }
            for (int xLeft = point.x - 1; xLeft >= 0; xLeft--)
            {
                Color color_ = buffer[xLeft + point.y * sizeX];
                if (PW_Color.DistanceSqrt(color_, seedColor) > threshold || color_ == this.color)
                    break;
                else
                    buffer[xLeft + point.y * sizeX] = this.color;

                if (point.y + 1 < sizeY)
                {
                    color_ = buffer[xLeft + point.y * sizeX + sizeX];
                    if (PW_Color.DistanceSqrt(color_, seedColor) < threshold && color_ != this.color)
                        pixels.Enqueue(new Point(xLeft, point.y + 1));
                }

                if (point.y - 1 >= 0)
                {
                    color_ = buffer[xLeft + point.y * sizeX - sizeX];
                    if (PW_Color.DistanceSqrt(color_, seedColor) < threshold && color_ != this.color)
                        pixels.Enqueue(new Point(xLeft, point.y - 1));
                }
            }
        }

        // Writes the result back over the same region it read, and FixedUpdate uploads it because
        // the caller sets needChange.
        if (selection)
        {
            texture2D.SetPixels(startSelection.x, startSelection.y, sizeX, sizeY, buffer);
        }
        else
        {
            texture2D.SetPixels(buffer);
        }
    }

    /// <summary>
    /// Runs at the fixed timestep. It redraws the selection outline from scratch so the dashes move
    /// with Time.time, shows the copy button only while a selection exists, and applies pending
    /// changes to both textures.
    /// </summary>
    public void FixedUpdate()
    {
        if (selection)
        {
            buttonCopy.gameObject.SetActive(true);
            ClearSelection();
            DrawRectangle(texture2DSelection, startSelection, endSelection, true);
        }
        else
        {
            buttonCopy.gameObject.SetActive(false);
        }
        if(needChange)
        {
            texture2D.Apply();
            needChange = false;
        }
        if(needChangeSelection)
        {
            texture2DSelection.Apply();
            needChangeSelection = false;
        }
    }

    public override void Exit()
    {
    }

    public void OnClickSave()
    {
    }

    /// <summary>
    /// Leaves without writing anything; the edited pixels are saved only through OnClickCompute.
    /// </summary>
    public void OnClickClose()
    {
        StateMachine.SetState(typeof(StateCreateMonster));
    }

    /// <summary>
    /// Selecting the active slot while the picker is open closes the picker. Selecting the active
    /// slot while it is closed, or any slot while it is open, opens or retargets the picker with
    /// that slot's colour and ApplyColor as its callback. Selecting the other slot while the picker
    /// is closed only switches the active slot.
    /// </summary>
    public void OnClickColor(int colorNumber)
    {
        Color currentColor = colorNumber == 0 ? color0 : color1;
        if (currentSelectedColor == colorNumber && dialogColorPicker.gameObject.activeInHierarchy)
        {
            dialogColorPicker.gameObject.SetActive(false);
        }
        else if (currentSelectedColor == colorNumber || dialogColorPicker.gameObject.activeInHierarchy)
        {
            currentSelectedColor = colorNumber;
            dialogColorPicker.gameObject.SetActive(true);
            dialogColorPicker.Set(currentColor, ApplyColor);
        }
        currentSelectedColor = colorNumber;
        Refresh();
    }

    /// <summary>
    /// Shared callback for the colour picker and the pipette; it writes to whichever slot is active
    /// when it is called, then updates the swatches.
    /// </summary>
    private void ApplyColor(Color color)
    {
        if(currentSelectedColor == 0)
        {
            color0 = color;
        }
        else
        {
            color1 = color;
        }
        Refresh();
    }

    public void OnClickZoom()
    {
        action = ACTION.ZOOM;
        Refresh();
    }
    public void OnClickPipette()
    {
        action = ACTION.PIPETTE;
        Refresh();
    }
    /// <summary>
    /// The brush size is the slider value truncated to int, while the label shows the slider's own
    /// value.
    /// </summary>
    public void OnSliderChangeStrokeSize()
    {
        size = (int)sizeSlider.value;
        textSlider.text = sizeSlider.value.ToString();
    }

    /// <summary>
    /// Encodes the whole sheet, alpha included, as PNG at the cache path built in Init.
    /// </summary>
    private void Save()
    {
        byte[] bytes = texture2D.EncodeToPNG();
        File.WriteAllBytes(filename, bytes);
        member.assetFilename = null;
        monster.avatar = null;
    }

    /// <summary>
    /// Clears the member's mesh and cache file and sets onlyAlpha, writes the PNG, then leaves for
    /// StateCreateMonster.
    /// </summary>
    public void OnClickCompute()
    {
        member.mesh = null;
        member.onlyAlpha = true;
        member.RemoveCacheFile();
        Save();
        OnClickClose();
    }

    /// <summary>
    /// With a selection it copies the half-open rectangle from start to end, for example start (10,
    /// 20) and end (60, 50) give 50 by 30 = 1500 colours. Without a selection it fills a
    /// sheet-sized clipboard with transparent pixels and leaves the stored sizes as they were.
    /// </summary>
    public void OnClickCopy() // copy
    {
        if (selection)
        {
            bufferCopySizeX = (short)(endSelection.x - startSelection.x);
            bufferCopySizeY = (short)(endSelection.y - startSelection.y);
            bufferCopy = texture2D.GetPixels(startSelection.x, startSelection.y, bufferCopySizeX, bufferCopySizeY);
        }
        else
        {
            bufferCopy = new Color[width * height];
            for (int i = 0; i < width * height; i++)
            {
                bufferCopy[i] = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            }
        }
    }

    /// <summary>
    /// Makes the selected half-open rectangle, or the whole sheet, transparent and uploads it at
    /// once. It takes no undo snapshot.
    /// </summary>
    public void OnClickClear() // clear
    {
        if (selection)
        {
            buffer = texture2D.GetPixels();
            for (int x = startSelection.x; x < endSelection.x; x++)
            {
                for(int y = startSelection.y; y < endSelection.y; y++)
                {
                    // Row-major index into the full sheet, because buffer was just re-read from
                    // the whole texture.
                    buffer[x + y * texture2D.width] = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                }
            }
        }
        else
        {
            for (int i = 0; i < width * height; i++)
            {
                buffer[i] = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            }
        }
        texture2D.SetPixels(buffer);
        texture2D.Apply();
    }

    public void OnClickPaint()
    {
        action = ACTION.PAINT_BUCKET;
        Refresh();
    }

    public void OnClickDraw()
    {
        action = ACTION.DRAW;
        Refresh();
    }

    public void OnClickEraser()
    {
        action = ACTION.ERASER;
        Refresh();
    }

    public void OnClickPaste() // paste
    {
        action = ACTION.PASTE;
        Refresh();
    }

    public void OnClickRectangle()
    {
        action = ACTION.RECTANGLE;
        Refresh();
    }

    public void OnClickCircle()
    {
        action = ACTION.CIRCLE;
        Refresh();
    }

    /// <summary>
    /// Toggles the selection and switches to the selection tool. Turning it off also wipes the
    /// overlay. Turning it on reuses the last corners until a new drag replaces them.
    /// </summary>
    public void OnClickSelection()
    {
        if (selection)
        {
            selection = false;
            ClearSelection();
        }
        else
        {
            selection = true;
        }
        action = ACTION.SELECTION;
        Refresh();
    }

    /// <summary>
    /// Unlike OnClickClear, this fills the whole sheet with opaque white and ignores the selection.
    /// </summary>
    public void OnClickClearYES()
    {
        buffer = new Color[width * height];
        for (int i = 0; i < width * height; i++)
        {
            buffer[i] = Color.white;
        }
        texture2D.SetPixels(buffer);
        texture2D.Apply();
    }

    /// <summary>
    /// Zooms by 10 percent per click, up to 8. Zooming in and then out is not exact: 1.0 becomes
    /// 1.1 and then 0.99, which clamps to 1.
    /// </summary>
    public void OnClickZoomIn()
    {
        sheet.transform.localScale *= 1.1f;
        if (sheet.transform.localScale.x > 8.0f)
        {
            sheet.transform.localScale = Vector3.one * 8.0f;
        }
        gameObject_zoomOut.SetActive(sheet.transform.localScale.x > 1.0f);
        gameObject_zoomIn.SetActive(sheet.transform.localScale.x < 8.0f);
        rectMove = Utility.GetScreenRect(sheet.GetComponent<RectTransform>());
        Remap();
    }

    public void OnClickSlider()
    {
        sliderDialog.SetActive(!sliderDialog.activeInHierarchy);
    }

    /// <summary>
    /// Below scale 1 the sheet is reset and recentred at local zero before Remap runs.
    /// </summary>
    public void OnClickZoomOut()
    {
        sheet.transform.localScale *= 0.9f;
        if (sheet.transform.localScale.x < 1.0f)
        {
            sheet.transform.localScale = Vector3.one;
            sheet.transform.localPosition = Vector3.zero;
        }
        gameObject_zoomOut.SetActive(sheet.transform.localScale.x > 1.0f);
        gameObject_zoomIn.SetActive(sheet.transform.localScale.x < 8.0f);
        rectMove = Utility.GetScreenRect(sheet.GetComponent<RectTransform>());
        Remap();
    }

    /// <summary>
    /// Drops any snapshot still in progress and ends the shape drag, then restores the newest
    /// committed snapshot and removes it from the list. FixedUpdate uploads the restored pixels.
    /// </summary>
    public void OnClickUndo()
    {
        if (currentUndo != null)
        {
            currentUndo = null;
            actionInProgress = false;
        }
        if (undoList.Count > 0)
        {
            UndoDesc undo = undoList[undoList.Count - 1];
            texture2D.SetPixels(undo.buffer);
            needChange = true;
            undoList.RemoveAt(undoList.Count - 1);
        }
    }

    /// <summary>
    /// Keeps the keepCount entries with the highest value minus saturation, where keepCount is at
    /// least 10 or 0.005% of the pixels, and averages them in XYZ. hsvList is seeded with pixel 0
    /// and the loop visits pixel 0 again, so it can be counted twice. Sorting after every insert
    /// makes this O(pixels * keepCount log keepCount).
    /// </summary>
    PW_Color GetWhitestPoint_MeanV(Color[] buffer, int width, int height) // get average brightness of brightest pixels
    {
        // Example: a 512 by 512 sheet has 262144 pixels, times 0.00005 gives 13, and max(10, 13)
        // keeps 13.
        float ratioDemiVMax = 0.00005f;
        int keepCount = Mathf.Max(10, (int)((float)width * height * ratioDemiVMax));
        List<Vector3> hsvList = new List<Vector3>();
        PW_Color curColor = new PW_Color(buffer[0]);
        Vector3 lastColor = new Vector3(curColor.h, curColor.s, curColor.v);
        CompareColorZ compareColorZ = new CompareColorZ();
        hsvList.Add(lastColor);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                curColor = new PW_Color(buffer[x + y * width]);
                Vector3 color = new Vector3(curColor.h, curColor.s, curColor.v);
                // After each sort, index 0 holds the lowest v minus s score. A pixel gets in when
                // it beats that score or while the list is not yet full, and removing index 0
                // trims the list back to keepCount.
                lastColor = hsvList[0];
                if (color.z - color.y > lastColor.z - lastColor.y || hsvList.Count < keepCount)
                {
                    hsvList.Add(color);
                    hsvList.Sort(compareColorZ);
                    if (hsvList.Count == keepCount + 1)
                    {
                        hsvList.RemoveAt(0);
                    }
                }
            }
        }
        // Rebuilds a PW_Color from each kept h, s and v, and sums the X, Y and Z values it
        // reports.
        Vector3 sum = Vector3.zero;
        for (int i = 0; i < hsvList.Count; i++)
        {
            PW_Color color = new PW_Color();
            color.h = hsvList[i].x;
            color.s = hsvList[i].y;
            color.v = hsvList[i].z;
            sum += new Vector3(color.X, color.Y, color.Z);
        }
        sum /= hsvList.Count;
        // The mean is written into curColor, which still holds the last pixel visited, and a new
        // PW_Color copied from it is returned.
        curColor.X = sum.x;
        curColor.Y = sum.y;
        curColor.Z = sum.z;
        return new PW_Color(curColor);
    }

    /// <summary>
    /// Inclusive on both corners. Copy, clear and fill stop one short of endSelection, so this test
    /// lets edits reach one more row and column than those use.
    /// </summary>
    private bool IsInSelection(int x, int y)
    {
        return !selection || (x >= startSelection.x && x <= endSelection.x && y >= startSelection.y && y <= endSelection.y);
    }

    /// <summary>
    /// Recolours both swatches and moves the two highlight markers onto the active tool and palette
    /// buttons. In zoom mode it also shows the zoom buttons that still have room to act.
    /// </summary>
    private void Refresh()
    {
        buttonColor0.color = color0;
        buttonColor1.color = color1;
        switch (action)
        {
            case ACTION.DRAW:
                selectionAction.position = buttonDraw.transform.position;
                break;
            case ACTION.RECTANGLE:
                selectionAction.position = buttonRectangle.transform.position;
                break;
            case ACTION.CIRCLE:
                selectionAction.position = buttonCircle.transform.position;
                break;
            case ACTION.PAINT_BUCKET:
                selectionAction.position = buttonPaint.transform.position;
                break;
            case ACTION.ZOOM:
                selectionAction.position = buttonMove.transform.position;
                gameObject_zoomOut.SetActive(sheet.transform.localScale.x > 1.0f);
                gameObject_zoomIn.SetActive(sheet.transform.localScale.x < 8.0f);
                break;
            case ACTION.SELECTION:
                selectionAction.position = buttonSelection.transform.position;
                break;
            case ACTION.PIPETTE:
                selectionAction.position = buttonPipette.transform.position;
                break;
            case ACTION.ERASER:
                selectionAction.position = buttonEraser.transform.position;
                break;
            case ACTION.PASTE:
                selectionAction.position = buttonPaste.transform.position;
                break;
            default:
                break;
        }
        switch (currentSelectedColor)
        {
            case 0:
                selectionColor.position = buttonColor0.transform.position;
                break;
            case 1:
                selectionColor.position = buttonColor1.transform.position;
                break;
        }

    }
}
