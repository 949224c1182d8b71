/*
 * Draws into a Texture2D and computes screen rectangles for UI elements. Lines are traced with an
 * integer error term and stamped as small rectangles, using the shared static color and size. A
 * white-balance pass averages the brightest, least saturated pixels and scales every pixel so that
 * this average maps onto white. Nothing here calls Apply on the texture, so callers must do so
 * before the changes show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Draw {
    /// <summary>
    /// DrawLine passes this color to every stamp it draws.
    /// </summary>
    public static Color color = Color.black;     // 描く色
    /// <summary>
    /// Half-width of each stamp; the half-height is derived from it in DrawPointInLine.
    /// </summary>
    public static int size = 2;                //描くサイズ

    //------------------------------------------
    // 点を出力する関数
    //-------------------
    public static void DrawPointInLine(Texture2D texture2D,int x0, int y0, Color color, bool fill)
    {
        int x_size = size;
        // Integer division: size 2 gives x_size 2 and y_size 10/3 = 3.
        int y_size = size * 5 / 3;
        if (fill) {
            // Upper bounds are exclusive, so with size 2 at (10,10) the filled box covers x 8..11
            // and y 7..12, clipped to the texture.
            for (int i = Mathf.Max(0, x0 - x_size); i < Mathf.Min(texture2D.width, x0 + x_size); i++) {
                for (int j = Mathf.Max(0, y0 - y_size); j < Mathf.Min(texture2D.height, y0 + y_size); j++) {
                    texture2D.SetPixel(i, j, color);
                }
            }
        }
        else
        {
            //横線
            for (int i=Mathf.Max(0, x0-x_size); i< Mathf.Min(texture2D.width, x0 + x_size); i++)
            {
                // Outline mode draws only the edges at y0±y_size, and skips each edge that lies
                // off the texture.
                if (y0 - y_size >= 0 && y0 - y_size < texture2D.height)
                texture2D.SetPixel(i, y0-y_size, color);
                if (y0 + y_size >= 0 && y0 + y_size < texture2D.height)
                texture2D.SetPixel(i, y0 + y_size, color);
            }
            //縦線
            for (int i = Mathf.Max(0, y0-y_size); i < Mathf.Min(texture2D.height, y0 + y_size+1); i++)
            {
                if (x0 - x_size >= 0 && x0 - x_size < texture2D.width)
                texture2D.SetPixel(x0 - x_size, i, color);
                if (x0 + x_size >= 0 && x0 + x_size < texture2D.width)
                texture2D.SetPixel(x0 + x_size, i, color);

            }
        }
        

    }

    // テクスチャー上で直線を引く
    public static void DrawLine(Texture2D texture2D,int x0, int y0, int x1, int y1, bool fill)
    {
        int dy = y1 - y0;
        int dx = x1 - x0;
        int stepx, stepy;

        // The signs move into the step values so the error arithmetic below works on absolute
        // deltas only.
        if (dy < 0) { dy = -dy; stepy = -1; }
        else { stepy = 1; }
        if (dx < 0) { dx = -dx; stepx = -1; }
        else { stepx = 1; }
        // Doubling both deltas makes the initial half-step offset an exact integer: fraction
        // starts at 2dy-dx (or 2dx-dy).
        dy <<= 1;
        dx <<= 1;

        float fraction = 0;
        // Only the first stamp honours fill; every later stamp is drawn as an outline.
        DrawPointInLine(texture2D, x0, y0, color, fill);
        // When the deltas are equal, the y-major branch is used.
        if (dx > dy)
        {
            fraction = dy - (dx >> 1);
            // The loop stops one pixel short, so the end point gets no stamp. From (0,0) to (4,2)
            // the stamps fall at (0,0), (1,1), (2,1) and (3,2).
            while (Mathf.Abs(x0 - x1) > 1)
            {
                // A non-negative error means the minor axis is due a step, and removing the
                // doubled major delta pays for it.
                if (fraction >= 0)
                {
                    y0 += stepy;
                    fraction -= dx;
                }
                x0 += stepx;
                fraction += dy;
                DrawPointInLine(texture2D, x0, y0, color, false);
            }
        }
        else
        {
            fraction = dx - (dy >> 1);
            while ( Mathf.Abs(y0-y1)>1)
            {
                if (fraction >= 0)
                {
                    x0 += stepx;
                    fraction -= dy;
                }
                y0 += stepy;
                fraction += dx;
                DrawPointInLine(texture2D, x0, y0, color, false);
            }
        }
    }
    //-------------------------------------------
    // 矩形を計算するファンクション -1から1のスケールから->ピクセル
    //-------------------------------------------
    public static Rect GetScreenRect(RectTransform rectTransform)
    {
        Vector3[] result = new Vector3[4];
        Vector3[] screenResult = new Vector3[2];
        // Unity returns the corners clockwise from bottom-left, so result[1] is top-left and
        // result[3] is bottom-right.
        rectTransform.GetWorldCorners(result);
        // These modes need the canvas camera for projection; overlay canvases use a null camera.
        // Game.instance must already be set.
        if (Game.instance.canvas.renderMode == RenderMode.ScreenSpaceCamera || Game.instance.canvas.renderMode == RenderMode.WorldSpace)
        {
            screenResult[0] = RectTransformUtility.WorldToScreenPoint(Game.instance.canvas.worldCamera, result[1]);
            screenResult[1] = RectTransformUtility.WorldToScreenPoint(Game.instance.canvas.worldCamera, result[3]);

        }
        else
        {
            screenResult[0] = RectTransformUtility.WorldToScreenPoint(null, result[1]);
            screenResult[1] = RectTransformUtility.WorldToScreenPoint(null, result[3]);
        }

        // The position is the top-left corner, and the size runs to bottom-right, so the height
        // comes out negative because screen y grows upward.
        Rect rectResult = new Rect(
            screenResult[0],
            screenResult[1] - screenResult[0]
            );
        rectResult.height = Mathf.Abs(rectResult.height);
        // This moves y to the bottom edge. Top-left (100,500) and bottom-right (300,200) give size
        // (200,-300), then height 300 and y 200.
        rectResult.y -= rectResult.height;

        return rectResult;
    }

    //-------------------------------------------
    // 白のバランスを整えるファンクション
    //-------------------------------------------
    public static Texture2D ExtendBalanceBlanc(Texture2D texture)
    {
        Color32[] pixels = texture.GetPixels32(); //ピクセル情報を取得
        PW_Color[] colorHSVs = new PW_Color[pixels.Length];
        for (int i = 0; i < pixels.Length; i++)
        {
            colorHSVs[i] = new PW_Color(pixels[i]);
        }
        // Both matrices are the identity, so fm equals the per-channel diagonal scale m.
        Matrix3x3 mForMatrix = new Matrix3x3(1, 0, 0, 0, 1, 0, 0, 0, 1);
        Matrix3x3 iForMatrix = new Matrix3x3(1, 0, 0, 0, 1, 0, 0, 0, 1);

        //find whitest part
        PW_Color whitest = GetWhitestPoint(colorHSVs, 0.00005f);//最高点を取り出す
        PW_Color white = PW_Color.white;//ホワイトを取り出す
        Vector3 whiteP = new Vector3(whitest.X, whitest.Y, whitest.Z);
        Vector3 whiteK = new Vector3(white.X, white.Y, white.Z);

        Vector3 tk = mForMatrix.MultiplyVector(whiteK);
        Vector3 tp = mForMatrix.MultiplyVector(whiteP);

        // Each channel is scaled by white/whitest, so the averaged whitest colour maps onto
        // PW_Color.white.
        Matrix3x3 m = new Matrix3x3(tk.x / tp.x, 0, 0, 0, tk.y / tp.y, 0, 0, 0, tk.z / tp.z);
        Matrix3x3 fm = iForMatrix * m * mForMatrix;
        for (int i = 0; i < colorHSVs.Length; i++) //影響しそうなピクセルを取り出して
        {
            PW_Color c = colorHSVs[i];
            Vector3 v3 = new Vector3(c.X, c.Y, c.Z);
            v3 = fm.MultiplyVector(v3);
            c.X = v3.x;
            c.Y = v3.y;
            c.Z = v3.z;
            pixels[i] = c.GetColor();
        }
        // The texture passed in is changed in place and also returned.
        texture.SetPixels32(pixels); //ピクセル情報をセット
        return texture;
    }
    public class CompareColorZ : IComparer<Vector3>
    {
        public int Compare(Vector3 x, Vector3 y)
        {
            // Ranks by z minus y, scaled by 1000 and truncated, so gaps below 0.001 compare equal.
            // In GetWhitestPoint this is value minus saturation.
            return (int)((x.z - x.y) * 1000  - (y.z- y.y) * 1000);
        }
    }

    //ほわいとを取得するさまざまな方法
    private static PW_Color GetWhitestPoint(PW_Color[] colors, float percent = 0.00005f)
    {
        // This keeps at least 10 candidates; for 1,000,000 pixels at 0.00005 it keeps 50. colors
        // must not be empty, because colors[0] is read.
        int minI = Mathf.Max(10, (int)(colors.Length * percent));

        List<Vector3> wc = new List<Vector3>();

        //HSV<=>RGB
        PW_Color whitest;
        Vector3 wcV;

        whitest = colors[0];
        wcV = new Vector3(whitest.h, whitest.s, whitest.v);
        CompareColorZ comp = new CompareColorZ();
        wc.Add(wcV);

        for (int i = 0; i < colors.Length; i++)
        {
            whitest = colors[i];
            Vector3 pWhite = new Vector3(whitest.h, whitest.s, whitest.v);
            wcV = wc[0];
            // After sorting, wc[0] holds the lowest-ranked candidate. A pixel enters if it beats
            // that candidate, or while the list is not yet full.
            if (pWhite.z - pWhite.y > wcV.z - wcV.y || wc.Count < minI)
            {
                wc.Add(pWhite);
                wc.Sort(comp); //並び替える
                // Dropping the smallest once the count passes minI keeps only the best minI
                // candidates.
                if (wc.Count == minI + 1)
                    wc.RemoveAt(0); // remove the smallest

            }
        }

        Vector3 whiteMean = Vector3.zero;
        // Each kept h,s,v is turned back into a PW_Color so the average is taken in X,Y,Z space.
        for (int i = 0; i < wc.Count; i++)
        {
            PW_Color hsvc = new PW_Color();
            hsvc.h = wc[i].x; hsvc.s = wc[i].y; hsvc.v = wc[i].z;
            whiteMean += new Vector3(hsvc.X, hsvc.Y, hsvc.Z);
        }
        whiteMean /= wc.Count;
        // Starts from a copy of the last pixel examined, then overwrites its X, Y and Z with the
        // mean.
        whitest = new PW_Color(whitest);
        whitest.X = whiteMean.x;
        whitest.Y = whiteMean.y;
        whitest.Z = whiteMean.z;

        return new PW_Color(whitest);
    }

}
