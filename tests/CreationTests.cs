/*
 * Drives the game through GameRun: each test builds a command script, plays it in a fresh game
 * process and then checks the printed screens and the files left under GAME_DATA. Helpers turn
 * sheet texels into screen touches, expand a colour choice into its taps, read a saved PNG with y
 * counted up, find a monster's folder from user.json's monstersId list and write test pictures.
 * Data carries over between Play calls of one GameRun, so a second Play checks what a restart
 * loads. Two tests call game classes in the test process instead, and one of them points GAME_DATA
 * at its own temporary folder and resets the engine loop around its work.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using StbImageSharp;
using StbImageWriteSharp;
using Xunit;
using static GameRun;

/// <summary>
/// Making a monster, played from the start: drawn part by part in StateDraw, or made from a photo
/// (camera, picker or online sample), cropped, masked and skinned; then the menu's carousel, the
/// detail screen, credits, settings and achievements. Also the rules those jobs rest on.
/// </summary>
public class CreationTests
{
    /// <summary>
    /// Reaches the in-app creation screen from the menu; each script that uses it adds its own
    /// OnClick_Draw to open the sheet.
    /// </summary>
    static readonly string[] toDraw = { "click StateMenu.OnClick_AddMonster", "click StateSelectCreationMethod.OnClick_InApp" };

    /// <summary>A touch on texel (x, y) of StateDraw's 128-texel sheet, which spans screen 90..990 and 710..1610.</summary>
    static string Sheet(int x, int y)
    {
        // The sheet is 900 px for 128 texels, about 7 px each; integer division gives the texel's
        // left or top edge, and the extra 3 px past 90 and 710 keep the touch inside that texel.
        // Sheet(20, 20): 20 * 900 / 128 = 140, so the touch lands at 233, 853.
        return "touch " + (93 + x * 900 / 128) + " " + (713 + y * 900 / 128);
    }

    /// <summary>A colour of the picker's palette for colour slot 0 or 1: a tap selects another slot, a tap on the selected one opens the picker, a third closes it.</summary>
    static string[] Colour(int slot, int palette, bool otherSlot = true)
    {
        string tap = "click StateDraw.OnClickColor " + slot;
        // With otherSlot, the first tap only moves the selection to this slot, so the next tap
        // opens the picker; Colour(1, 3) gives four commands, and Colour(0, 5, false) gives three,
        // for when slot 0 is already selected.
        return (otherSlot ? new[] { tap } : new string[0]).Concat(new[] { tap, "click DialogColorPicker.OnClick_Palette " + palette, tap }).ToArray();
    }

    static ImageResult Image(string path)
    {
        // Decodes to four bytes per pixel whatever channels the file has, which Texel's index
        // relies on.
        return ImageResult.FromMemory(File.ReadAllBytes(path), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
    }

    /// <summary>The RGBA of texel (x, y), y up as the game's textures count it.</summary>
    static byte[] Texel(ImageResult image, int x, int y)
    {
        // The file stores the top row first, so y is flipped: on a 128 x 128 sheet, texel (20, 40)
        // sits in file row 87 and starts at byte (87 * 128 + 20) * 4 = 44624.
        int i = ((image.Height - 1 - y) * image.Width + x) * 4;
        return image.Data.Skip(i).Take(4).ToArray();
    }

    static string MonsterFolder(GameRun run, int index)
    {
        // user.json lists monster ids in creation order; each monster's files live in a folder
        // named by its id under GAME_DATA.
        string user = File.ReadAllText(Path.Combine(run.settings["GAME_DATA"], "user.json"));
        return Path.Combine(run.settings["GAME_DATA"], JsonNode.Parse(user)["monstersId"][index].GetValue<string>());
    }

    /// <summary>An RGB picture, colour(x, y) with y down as in the file.</summary>
    static void WritePicture(string path, int width, int height, Func<int, int, byte[]> colour)
    {
        // Three bytes per pixel, row by row from the top; colour must give exactly three bytes,
        // because CopyTo writes the whole array it is given.
        byte[] data = new byte[width * height * 3];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                colour(x, y).CopyTo(data, (x + y * width) * 3);
        using (var stream = File.Create(path))
            new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
    }

    /// <summary>
    /// Draws the body with each StateDraw tool in turn and gives each of the other three parts one
    /// stroke. It then saves and checks the part files, the body's texels and a reload in a second
    /// Play.
    /// </summary>
    [Fact]
    public void DrawnMonsterIsSavedShownInTheCarouselAndLoadsAfterARestart()
    {
        using (var run = new GameRun())
        {
            // Clearing first starts from a blank sheet, and the slider is set to the 2 the screen
            // must echo. The rectangle is pressed at 20, dragged through 40 and released at 60, so
            // its outline spans texels 20 to 60; the selection from 30 to 50 frames the copied
            // square the same way.
            string output = run.Play(Script(toDraw, "click StateCreateMonster.OnClick_Draw",
                "click StateDraw.OnClickClearYES", "click UnityEngine.UI.Slider.set_value 2", "screen",
                // A red rectangle, filled blue inside; a yellow fill outside, undone.
                Colour(1, 3), "click StateDraw.OnClickRectangle", Sheet(20, 20), Sheet(40, 40), Sheet(60, 60), "release",
                Colour(0, 8), "click StateDraw.OnClickPaint", Sheet(40, 40), "release",
                Colour(0, 5, false), Sheet(100, 100), "release", "click StateDraw.OnClickUndo",
                // A red circle round (100, 30), a green line, erased across.
                "click StateDraw.OnClickColor 1", "click StateDraw.OnClickCircle", Sheet(100, 30), Sheet(110, 30), "release",
                Colour(0, 6), "click StateDraw.OnClickDraw", Sheet(80, 10), Sheet(80, 30), Sheet(80, 50), "release",
                "click StateDraw.OnClickEraser", Sheet(70, 30), Sheet(90, 30), "release",
                // A blue square copied out of the rectangle and pasted round (100, 100).
                "click StateDraw.OnClickSelection", Sheet(30, 30), Sheet(40, 40), Sheet(50, 50), "release", "click StateDraw.OnClickCopy",
                "click StateDraw.OnClickSelection", "click StateDraw.OnClickPaste", Sheet(100, 100), Sheet(100, 100), "release",
                // The pipette takes the rectangle's red for a line at x 110.
                "click StateDraw.OnClickPipette", Sheet(20, 40), "release", "click StateDraw.OnClickDraw", Sheet(110, 60), Sheet(110, 80), "release",
                // Zoomed in 1.21 times (1089 px wide) and panned 200 px right, the sheet stays on the screen's left
                // edge: a line at screen x 300 lands at texel 300 / 1089 * 128 = 35.
                "click StateDraw.OnClickZoom", "click StateDraw.OnClickZoomIn", "click StateDraw.OnClickZoomIn", "touch 400 1000", "touch 600 1000", "release",
                "click StateDraw.OnClickDraw", "touch 300 1350", "touch 300 1380", "release", "click StateDraw.OnClickZoomOut",
                "wait 0.1", "click StateDraw.OnClickCompute",
                "click StateCreateMonster.OnClick_Member 1", "click StateCreateMonster.OnClick_Draw", "click StateDraw.OnClickDraw", Sheet(30, 30), Sheet(60, 60), "release", "click StateDraw.OnClickCompute",
                "click StateCreateMonster.OnClick_Member 2", "click StateCreateMonster.OnClick_Draw", Sheet(30, 30), Sheet(60, 40), "release", "click StateDraw.OnClickCompute",
                "click StateCreateMonster.OnClick_Member 3", "click StateCreateMonster.OnClick_Draw", Sheet(30, 30), Sheet(60, 40), "release", "click StateDraw.OnClickCompute",
                "click StateCreateMonster.OnClick_Save", "click StateDetailMonster.OnClick_Back", "screen"));
            Assert.Contains("[textSlider] 2", output);
            Assert.Contains("[textMonsterName] Monster 1", output);
            // A StateDraw frame in the output would be a stack trace printed from the drawing
            // code.
            Assert.DoesNotContain("at StateDraw", output);

            // Every part, not only the drawn body, must have been written as an image with its
            // json beside it.
            string folder = MonsterFolder(run, 0);
            foreach (string part in new[] { "BODY", "HEAD", "ARMS", "LEGS" })
            {
                Assert.True(File.Exists(Path.Combine(folder, part + ".png")), part);
                Assert.True(File.Exists(Path.Combine(folder, part + ".json")), part);
            }
            ImageResult body = Image(Path.Combine(folder, "BODY.png"));
            byte[] red = { 255, 0, 0, 255 }, blue = { 0, 0, 255, 255 }, green = { 0, 255, 0, 255 }, white = { 255, 255, 255, 255 };
            // Inside the rectangle 20..60, (20, 40) is its red left edge and (40, 40) its blue
            // fill. (70, 70) and (120, 120) stay white because the yellow fill was undone.
            Assert.Equal(red, Texel(body, 20, 40));
            Assert.Equal(blue, Texel(body, 40, 40));
            Assert.Equal(white, Texel(body, 70, 70));
            Assert.Equal(white, Texel(body, 120, 120));
            // The circle's radius is the 10 texels from (100, 30) to (110, 30), so its edge passes
            // through (110, 30). The green line from y 10 to 50 keeps (80, 45) but loses (80, 30)
            // to the eraser's pass from 70 to 90, which leaves that texel transparent.
            Assert.Equal(red, Texel(body, 110, 30));
            Assert.Equal(green, Texel(body, 80, 45));
            Assert.Equal(0, Texel(body, 80, 30)[3]);
            // (100, 100) holds the pasted blue, (110, 70) the pipette's red line from 60 to 80,
            // and (35, 88) the line drawn while zoomed.
            Assert.Equal(blue, Texel(body, 100, 100));
            Assert.Equal(red, Texel(body, 110, 70));
            Assert.Equal(red, Texel(body, 35, 88));

            // A new process loads the saved monster, so a failed generation or texture load here
            // means the saved files do not read back.
            output = run.Play("click StateMenu.OnClick_Play", "screen");
            Assert.Contains("[textName] Monster 1", output);
            Assert.DoesNotContain("Generate failed", output);
            Assert.DoesNotContain("Cannot load texture", output);
        }
    }

    /// <summary>
    /// A rectangle released off the sheet is kept, and the next starts where it is pressed; a bucket
    /// tapped beside the selection fills nothing.
    /// </summary>
    [Fact]
    public void AShapeReleasedOffTheSheetIsKeptAndABucketBesideTheSelectionFillsNothing()
    {
        using (var run = new GameRun())
        {
            // The first rectangle is pressed at 20 and dragged to 40, then the touch leaves the
            // sheet below its 1610 bottom before release; the second is pressed at 80 and released
            // at 100. The selection spans texels 60 to 90 across and 30 to 60 up, and the bucket
            // is tapped at (50, 45), outside it.
            string output = run.Play(Script(toDraw, "click StateCreateMonster.OnClick_Draw", "click StateDraw.OnClickClearYES", "click StateDraw.OnClickRectangle",
                Sheet(20, 20), Sheet(40, 40), "touch 540 1700", "release", "wait 0.1", Sheet(80, 80), Sheet(100, 100), "release",
                "click StateDraw.OnClickSelection", Sheet(60, 30), Sheet(90, 60), "release", "click StateDraw.OnClickPaint", Sheet(50, 45), "release",
                "wait 0.1", "click StateDraw.OnClickCompute", "click StateCreateMonster.OnClick_Save"));
            ImageResult body = Image(Path.Combine(MonsterFolder(run, 0), "BODY.png"));
            byte[] green = { 0, 255, 0, 255 }, white = { 255, 255, 255, 255 };
            // No colour is picked, so shapes use the sheet's starting colour, green per these
            // checks. (40, 30) is the first rectangle's right edge, so the off-sheet touch did not
            // move its corner; (100, 90) is the second's edge, so it began at 80 rather than where
            // the first ended.
            Assert.Equal(green, Texel(body, 40, 30));
            Assert.Equal(green, Texel(body, 100, 90));
            // (75, 45) lies inside the selection, so white there shows that the bucket filled
            // nothing on either side of the selection's border.
            Assert.Equal(white, Texel(body, 60, 100));
            Assert.Equal(white, Texel(body, 75, 45));
            Assert.DoesNotContain("at StateDraw", output);
        }
    }

    /// <summary>
    /// White balance brings the picture's whitest to white and keeps a dark pixel dark; white has no
    /// HSL saturation; the two diagonals of a square cross, two of its sides do not.
    /// </summary>
    [Fact]
    public void WhiteBalanceHslOfWhiteAndCrossingSegments()
    {
        // Fifteen of the sixteen pixels are a mid grey 200 and the last is a dark 50. Balancing
        // must lift the grey, the picture's brightest, to near 255 while the dark one stays below
        // 100.
        var texture = new UnityEngine.Texture2D(4, 4, UnityEngine.TextureFormat.RGBA32, false);
        var pixels = Enumerable.Repeat(new UnityEngine.Color32(200, 200, 200, 255), 16).ToArray();
        pixels[15] = new UnityEngine.Color32(50, 50, 50, 255);
        texture.SetPixels32(pixels);
        UnityEngine.Color32[] balanced = Draw.ExtendBalanceBlanc(texture).GetPixels32();
        Assert.InRange((int)balanced[0].b, 251, 255);
        Assert.InRange((int)balanced[15].b, 0, 99);

        // Pure white has equal channels, so its saturation must come out as exactly zero.
        Assert.Equal(0f, new PW_Color(1f, 1f, 1f).S);

        // a-c and d-b are the square's diagonals and cross at (0.5, 0.5); a-b and d-c are its
        // bottom and top sides, which are parallel and one unit apart.
        UnityEngine.Vector2 a = new UnityEngine.Vector2(0, 0), b = new UnityEngine.Vector2(1, 0), c = new UnityEngine.Vector2(1, 1), d = new UnityEngine.Vector2(0, 1);
        Assert.True(Utility.AreLineSegmentsIntersectingDotProduct(a, c, d, b));
        Assert.False(Utility.AreLineSegmentsIntersectingDotProduct(a, b, d, c));
    }

    /// <summary>
    /// Opens the crop from every photo source, then carries the picker's picture through crop,
    /// brightness, mask and skinning. It checks final.png's alpha and reloads the saved monster in
    /// a second Play.
    /// </summary>
    [Fact]
    public void PhotoMonsterIsCroppedMaskedSkinnedAndLoadsAfterARestart()
    {
        using (var run = new GameRun())
        {
            // The server folder is served by a second process; samples/robot.png under it, a plain
            // dark 64 px picture, is the sample that the online browse can offer.
            string server = run.StartServer();
            Directory.CreateDirectory(Path.Combine(server, "samples"));
            WritePicture(Path.Combine(server, "samples", "robot.png"), 64, 64, (x, y) => new byte[] { 9, 9, 9 });
            // A dark square in the middle of a white picture.
            string picture = Path.Combine(run.dataFolder, "picture.png");
            // A 400 px picture, dark in x and y from 100 to 300 and near white elsewhere; camera
            // and picker both return it, and the sample site's host name is routed to the local
            // server's host and port.
            WritePicture(picture, 400, 400, (x, y) => x >= 100 && x < 300 && y >= 100 && y < 300 ? new byte[] { 30, 30, 90 } : new byte[] { 250, 250, 250 });
            run.settings["GAME_CAMERA_IMAGE"] = run.settings["GAME_PICK_IMAGE"] = picture;
            run.settings["GAME_HOSTS"] = "www.sample-images.example=" + new Uri(run.settings["GAME_SERVER"]).Authority;

            // Each of the first three sources opens the crop and is backed out of; only the
            // picker's picture goes on. It is rotated, its frame squared, dragged and unsquared,
            // then cut, brightened to 0.3 and masked with the three brushes before GO and OK.
            string output = run.Play("click StateMenu.OnClick_AddMonster", "click StateSelectCreationMethod.OnClick_Photo",
                "click StateTakePhoto.OnClickPhoto", "click StateCropPhoto.OnClickBack",
                // The first online browse offers the skeleton sample; later ones the site's samples.
                "click StateTakePhoto.OnClickOnline", "click UnityEngine.UI.Button.Press", "click StateCropPhoto.OnClickBack",
                "click StateTakePhoto.OnClickOnline", "wait 0.5", "click browseButtonPrefab(Clone):2/UnityEngine.UI.Button.Press", "click StateCropPhoto.OnClickBack",
                "click StateTakePhoto.OnClickBrowse", "screen",
                "click StateCropPhoto.Rotate True", "wait 0.7", "click StateCropPhoto.OnClickSquare",
                "touch 252 1248", "touch 276 1224", "touch 300 1200", "release", "click StateCropPhoto.OnClickSquare",
                "click StateCropPhoto.OnClickDoCrop", "wait 1",
                "click sliderBrightness/UnityEngine.UI.Slider.set_value 0.3", "wait 0.6", "screen",
                "click StateMaskPhoto.OnClickBrushAdd", "touch 88 608", "touch 148 668", "release",
                "click StateMaskPhoto.OnClickBrushRemove", "touch 540 1060", "touch 560 1080", "release",
                "click StateMaskPhoto.OnClickBrushRestore", "touch 1000 1500", "touch 1020 1520", "release",
                "click StateMaskPhoto.OnClickGO", "screen", "click StateSkinning.OnClickOK", "screen");
            // Camera, preset, the site's sample and the picker each open the crop.
            Assert.Equal(4, output.Split("screen: StateCropPhoto").Length - 1);
            // No source's picture failed to load, and the breadcrumb shows the crop step reached
            // through the photo method.
            Assert.DoesNotContain("Cannot load file", output);
            Assert.Contains("[textAriane] New monster > Method > Photo > <b>Crop</b>", output);
            Assert.Contains("[textSliderBrightness] 30%", output);
            Assert.Contains("screen: StateSkinning", output);
            Assert.Contains("[textName] Monster 1", output);
            // The sample chosen online was copied into the game's own data folder.
            Assert.True(File.Exists(Path.Combine(run.settings["GAME_DATA"], "samples", "robot.png")));

            // Texel counts y up from the bottom row of final.png, as for the game's textures.
            ImageResult final = Image(Path.Combine(run.settings["GAME_DATA"], "final.png"));
            Assert.Equal(255, Texel(final, 45, 45)[3]);   // brush add on the white
            Assert.Equal(0, Texel(final, 260, 260)[3]);   // brush remove on the square
            Assert.Equal(255, Texel(final, 180, 256)[3]); // the square
            Assert.Equal(0, Texel(final, 500, 20)[3]);    // the white
            // A photo monster is saved as a single full-body part instead of the four drawn parts.
            string folder = MonsterFolder(run, 0);
            Assert.True(File.Exists(Path.Combine(folder, "FULL_BODY.png")));
            Assert.True(File.Exists(Path.Combine(folder, "FULL_BODY.json")));

            // The restart must show the saved monster in the menu and on the detail screen, and
            // start a fight with it.
            output = run.Play("screen", "click StateMenu.OnClick_Play", "screen", "click StateDetailMonster.OnClick_Play", "wait 0.5");
            Assert.Contains("[textMonsterName] Monster 1", output);
            Assert.Contains("[textName] Monster 1", output);
            Assert.Contains("screen: StatePlay", output);
            Assert.DoesNotContain("Generate failed", output);
        }
    }

    /// <summary>
    /// Makes two monsters with no drawing and walks the carousel. It then deletes the first
    /// monster's folder to check that the menu marks it invalid and offers to remove it.
    /// </summary>
    [Fact]
    public void CarouselBrowsesAndOffersToRemoveAMonsterThatCannotLoad()
    {
        using (var run = new GameRun())
        {
            string[] make = { "click StateMenu.OnClick_AddMonster", "click StateSelectCreationMethod.OnClick_InApp", "click StateCreateMonster.OnClick_Save", "click StateDetailMonster.OnClick_Back" };
            // Both creations run in one Play; each ends back on the menu, so the second starts
            // from the add button.
            run.Play(make.Concat(make).ToArray());
            // Two steps back land on Monster 1, per the first check; each step forward then moves
            // one place, and the place after Monster 2 shows no monster name.
            string output = run.Play("click StateMenu.OnClick_PreviousMonster", "click StateMenu.OnClick_PreviousMonster", "screen",
                "click StateMenu.OnClick_NextMonster", "screen", "click StateMenu.OnClick_NextMonster", "screen");
            // Splitting on the echoed screen command gives the text printed after each one; the
            // part before the first is dropped.
            string[] screens = output.Split("> screen").Skip(1).ToArray();
            Assert.Contains("[textMonsterName] Monster 1", screens[0]);
            Assert.Contains("[textMonsterName] Monster 2", screens[1]);
            Assert.DoesNotContain("[textMonsterName]", screens[2]);

            // The first monster's files are lost and the server has none: it is shown invalid.
            Directory.Delete(MonsterFolder(run, 0), true);
            // GAME_SERVER still points at port 1, so the lost files cannot be fetched back; the
            // wait lets the load attempt end before the screen is printed.
            output = run.Play("click StateMenu.OnClick_PreviousMonster", "click StateMenu.OnClick_PreviousMonster", "wait 0.3", "screen",
                "click StateMenu.OnClick_Play", "screen", "click DialogUI.OnClick_Yes", "screen");
            Assert.Contains("[textMonsterName] INVALID", output);
            Assert.Contains("[message] Remove Monster?", output);
            // Only the text after the Yes is searched, so Monster 2 must be what the carousel
            // shows once the first is removed; user.json then keeps only its id.
            Assert.Contains("[textMonsterName] Monster 2", output.Split("> click DialogUI.OnClick_Yes")[1]);
            string user = File.ReadAllText(Path.Combine(run.settings["GAME_DATA"], "user.json"));
            Assert.Single(JsonNode.Parse(user)["monstersId"].AsArray());
        }
    }

    /// <summary>
    /// Visits credits and settings and switches music and opponent damages off. It makes one
    /// monster and claims the creation step in achievements; a second Play checks that the settings
    /// persisted.
    /// </summary>
    [Fact]
    public void MenuOpensCreditsSettingsAndAchievementsWithTheCreationStepToClaim()
    {
        using (var run = new GameRun())
        {
            string output = run.Play("click StateMenu.OnClick_Credits", "screen", "click StateCredits.OnClick_Back",
                "click StateMenu.OnClick_Settings", "click StateSettings.OnClick_Music", "click StateSettings.OnClick_DamagesOpponent", "click StateSettings.OnClick_Back",
                "click StateMenu.OnClick_AddMonster", "click StateSelectCreationMethod.OnClick_InApp", "click StateCreateMonster.OnClick_Save",
                "click StateDetailMonster.OnClick_Back", "click StateMenu.OnClick_Success", "click StateSuccess.OnClick_Claim 3", "screen");
            Assert.Contains("[textCredits] A game where you make a monster", output);
            // One monster counts toward the first creation step of 2, and the claim leaves 2 gems.
            Assert.Contains("Monsters created : 1 / 2", output);
            Assert.Contains("[textGems] 2", output);

            output = run.Play("click StateMenu.OnClick_Settings", "screen");
            // Effects were never touched, so they stay on, while the two toggled settings read OFF
            // after the restart.
            Assert.Contains("[textMusic] Music: OFF", output);
            Assert.Contains("[textFX] Effects: ON", output);
            Assert.Contains("[textDamagesOpponent] Opponent damages: OFF", output);
        }
    }

    /// <summary>
    /// Dragging the bottom-right handle to the middle keeps the top-left quarter, which the crop
    /// scales up to the whole 512 square.
    /// </summary>
    [Fact]
    public void CropKeepsTheFramedPart()
    {
        using (var run = new GameRun())
        {
            string picture = Path.Combine(run.dataFolder, "quarters.png");
            byte[][] quarters = { new byte[] { 255, 0, 0 }, new byte[] { 0, 255, 0 }, new byte[] { 0, 0, 255 }, new byte[] { 255, 255, 0 } };
            // Top-left red, top-right green, bottom-left blue, bottom-right yellow.
            WritePicture(picture, 400, 400, (x, y) => quarters[(x < 200 ? 0 : 1) + (y < 200 ? 0 : 2)]);
            run.settings["GAME_PICK_IMAGE"] = picture;
            // The press starts on the frame's bottom-right handle and drags it to the screen's
            // centre, 540 by 960, halving the frame; the crop is then cut and given a second to
            // write cropped.png.
            string[] crop = { "touch 922 672", "touch 700 800", "touch 540 960", "release", "click StateCropPhoto.OnClickDoCrop", "wait 1" };
            run.Play(new[] { "click StateMenu.OnClick_AddMonster", "click StateSelectCreationMethod.OnClick_Photo", "click StateTakePhoto.OnClickBrowse" }.Concat(crop).ToArray());
            ImageResult cropped = Image(Path.Combine(run.settings["GAME_DATA"], "cropped.png"));
            Assert.Equal(512, cropped.Width);
            // Texel counts y up, so (100, 400) is near the top left and (400, 100) near the bottom
            // right; both being red means the red quarter fills the whole square.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, Texel(cropped, 100, 400));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, Texel(cropped, 400, 100));
        }
    }

    /// <summary>A mask that keeps nothing makes no monster: the skinning screen says so and OK saves nothing.</summary>
    [Fact]
    public void SkinningRefusesAPictureWhoseMaskKeptNothing()
    {
        using (var run = new GameRun())
        {
            string picture = Path.Combine(run.dataFolder, "white.png");
            // An all near-white picture, which the mask keeps none of.
            WritePicture(picture, 100, 100, (x, y) => new byte[] { 250, 250, 250 });
            run.settings["GAME_PICK_IMAGE"] = picture;
            // The crop is cut untouched. OK on skinning raises the dialog, the dialog's OK closes
            // it, and Back must then lead to the mask screen.
            string output = run.Play("click StateMenu.OnClick_AddMonster", "click StateSelectCreationMethod.OnClick_Photo", "click StateTakePhoto.OnClickBrowse",
                "click StateCropPhoto.OnClickDoCrop", "wait 1", "click StateMaskPhoto.OnClickGO", "screen", "click StateSkinning.OnClickOK",
                "click DialogUI.OnClick_OK", "click StateSkinning.OnClickBack");
            Assert.Contains("[message] Cannot make a monster of this picture.", output);
            Assert.DoesNotContain("screen: StateDetailMonster", output);
            Assert.Contains("screen: StateMaskPhoto", output.Split("> click StateSkinning.OnClickBack")[1]);
            Assert.Empty(JsonNode.Parse(File.ReadAllText(Path.Combine(run.settings["GAME_DATA"], "user.json")))["monstersId"].AsArray());
        }
    }

    /// <summary>
    /// A part's mesh covers its opaque regions only, one sub mesh per region (white counts as
    /// background unless onlyAlpha); it is read back from its file, and a bad file gives null.
    /// </summary>
    [Fact]
    public void MeshIsMadeOfTheOpaqueRegionsAndReadBackFromItsFile()
    {
        // The game's classes run in the test process here, so GAME_DATA goes into the environment.
        // The engine loop is reset before the work and again in finally, so later tests do not
        // inherit its state.
        string folder = Path.Combine(Path.GetTempPath(), "mesh-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("GAME_DATA", folder);
        UnityEngine.EngineLoop.Reset();
        try
        {
            // Opaque red where x and y are below 16, opaque white in the corner from 40 up,
            // transparent white elsewhere.
            var texture = new UnityEngine.Texture2D(64, 64, UnityEngine.TextureFormat.RGBA32, false);
            var pixels = new UnityEngine.Color[64 * 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                    pixels[x + y * 64] = x < 16 && y < 16 ? UnityEngine.Color.red : x >= 40 && y >= 40 ? UnityEngine.Color.white : new UnityEngine.Color(1, 1, 1, 0);
            texture.SetPixels(pixels);
            var mesh = new DYM.Mesh { texture = texture };
            // With onlyAlpha false, the white corner counts as background, which leaves the red
            // square as the single sub mesh; its vertices may reach 16, the square's outer edge.
            mesh.ParseTexture(false);
            var vertices = Assert.Single(mesh.subMeshList).vertices;
            Assert.True(vertices.All(v => v.x <= 16 && v.y <= 16));
            Assert.NotEmpty(mesh.subMeshList[0].triangles);

            // When only alpha counts, the white corner becomes a second region; the check expects
            // it at index 1, after the red one.
            mesh.ParseTexture(true);
            Assert.Equal(2, mesh.subMeshList.Count);
            Assert.True(mesh.subMeshList[1].vertices.All(v => v.x >= 40 && v.y >= 40));

            string file = Path.Combine(folder, "part.json");
            // Saving and reading back must keep both regions with the same vertices and triangles.
            mesh.Save(file);
            DYM.Mesh read = DYM.Mesh.CreateFromFile(file);
            Assert.Equal(2, read.subMeshList.Count);
            Assert.Equal(mesh.subMeshList[1].vertices, read.subMeshList[1].vertices);
            Assert.Equal(mesh.subMeshList[1].triangles, read.subMeshList[1].triangles);

            // Unparseable text and a missing file both give null instead of an exception.
            File.WriteAllText(file, "not a mesh");
            Assert.Null(DYM.Mesh.CreateFromFile(file));
            Assert.Null(DYM.Mesh.CreateFromFile(Path.Combine(folder, "missing.json")));
        }
        finally
        {
            UnityEngine.EngineLoop.Reset();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Draws a head and saves it, then in a later Play swaps it for a preset and cancels the edit;
    /// the monster's head entry and HEAD.png must be unchanged.
    /// </summary>
    [Fact]
    public void ACancelledDrawingEditLeavesTheMonsterAsItWasSaved()
    {
        using (var run = new GameRun())
        {
            run.Play(Script(toDraw, "click StateCreateMonster.OnClick_Member 1", "click StateCreateMonster.OnClick_Draw",
                "click StateDraw.OnClickDraw", Sheet(30, 30), Sheet(60, 60), "release", "click StateDraw.OnClickCompute", "click StateCreateMonster.OnClick_Save"));
            string folder = MonsterFolder(run, 0);
            // Reads the asset file name of the member whose _type is 1, the member that the edit
            // replaces.
            Func<string> head = () => (string)JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "monster.json")))["body"]["members"].AsArray().Single(m => m["_type"].GetValue<int>() == 1)["assetFilename"];
            string saved = head();
            // The bytes are kept so the check covers the file's content, not just the name that
            // points to it.
            byte[] drawn = File.ReadAllBytes(Path.Combine(folder, "HEAD.png"));
            // The drawn head is swapped for a preset, then the edit is cancelled.
            string output = run.Play("click StateMenu.OnClick_Play", "click StateDetailMonster.OnClick_Edit", "click StateSelectCreationMethod.OnClick_InApp",
                "click StateCreateMonster.OnClick_Member 1", "click StateCreateMonster.OnClick_Shape 1", "click StateCreateMonster.OnClick_Back",
                "click StateSelectCreationMethod.OnClickCancel", "screen", "click DialogUI.OnClick_Yes", "click StateDetailMonster.OnClick_Play", "wait 0.5");
            // Cancelling asks for confirmation; after Yes, the detail screen's Play must load the
            // saved head's texture.
            Assert.Contains("[message] Cancel your changes?", output);
            Assert.Contains("screen: StatePlay", output);
            Assert.DoesNotContain("Cannot load texture", output);
            Assert.Equal(saved, head());
            Assert.Equal(drawn, File.ReadAllBytes(Path.Combine(folder, "HEAD.png")));
        }
    }
}
