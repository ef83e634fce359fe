using Velleza;
using Xunit;

/// <summary>The stage's mapping of screen pixels to design space, and button clicks through it.</summary>
[Collection("Stage2D")]
public class SceneTests
{
    /// <summary>
    /// A 3000x1920 screen fits the 1440x960 design at scale 2 (1920 / 960), centred with 60 px
    /// left over on each side.
    /// </summary>
    static void SetupStage()
    {
        Stage2D.Setup(new Point2D(1440, 960));
        Stage2D.I.Resize(3000, 1920);
    }

    static void Tap(float downX, float downY, float upX, float upY)
    {
        Input.dispatchPointer(Input.PointerDown, downX, downY);
        Input.dispatchPointer(Input.PointerUp, upX, upY);
    }

    [Fact]
    public void ButtonClicksOnlyWhenPressedAndReleasedInsideItThroughTheStageScale()
    {
        SetupStage();
        // Design rectangle x 200..300, y 100..150, which is screen x 460..660, y 200..300.
        var sprite = new UISprite { X = 200, Y = 100, Width = 100, Height = 50 };
        Stage2D.I.AddChild(sprite);
        var clicks = 0;
        sprite.AddBehaviour(new ButtonBehaviour { OnClick = s => clicks++ });

        Tap(480, 220, 640, 290);
        Assert.Equal(1, clicks);

        // Screen 450 is design 195: left of the button, though inside it if the offset were lost.
        Tap(450, 220, 450, 220);
        // Screen 250, 120 is design 95, 60; it would be inside without the scale.
        Tap(250, 120, 250, 120);
        // Pressed inside, released outside.
        Tap(480, 220, 700, 220);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void PressGoesToTheTopmostSpriteAndBubblesToItsAncestors()
    {
        SetupStage();
        var panel = new Group2D { X = 100, Y = 100, Width = 400, Height = 300 };
        var under = new UISprite { Width = 100, Height = 100 };
        var over = new UISprite { Width = 100, Height = 100, Depth = 5 };
        var hidden = new UISprite { Width = 100, Height = 100, Depth = 9, Visible = false };
        panel.AddChild(over);
        panel.AddChild(under);
        panel.AddChild(hidden);
        Stage2D.I.AddChild(panel);
        Sprite2D pressedOnPanel = null, releasedOnPanel = null;
        panel.OnPointerDown += s => pressedOnPanel = s;
        panel.OnPointerUp += s => releasedOnPanel = s;

        // Design 110, 110 lies in all three children; the visible one of greatest depth takes it.
        Tap(60 + 220, 220, 2000, 1500);
        Assert.Same(over, pressedOnPanel);
        Assert.Same(over, releasedOnPanel);

        // Design 300, 300 is on the panel only.
        Tap(60 + 600, 600, 60 + 600, 600);
        Assert.Same(panel, pressedOnPanel);
    }

    [Fact]
    public void LabelLocaleTextTakesTheCurrentLanguagesTranslationWithItsArguments()
    {
        Locale.Init(null, "tr", null);
        Locale.set("tableSceneLog206", "%%0 sent %%1 a gift");
        var label = new Label { LocaleText = "Log: {locale:tableSceneLog206|Ali|Ayse}, {locale:missingKey}" };
        Assert.Equal("Log: Ali sent Ayse a gift, missingKey", label.Text);
    }

    [Fact]
    public void AnOpenDialogTakesTheTapsOnItsWholeAreaSoNothingUnderItIsPressed()
    {
        Stage2D.Setup(new Point2D(1440, 960));
        Stage2D.I.Resize(1440, 960);
        GameActivity.I ??= new GameActivity();
        Stage2D.I.AddChild(XmlLoader.loadFromAsset("layout/login.scene.xml"));
        var dialog = XmlLoader.loadFromAsset("layout/connection.xml");
        Stage2D.I.AddChild(dialog);

        // Over the login's Facebook button, on no button of the dialog.
        Assert.Same(dialog, Stage2D.I.HitTest(600, 520));
    }

    [Fact]
    public void GoingToTheCurrentSceneAgainKeepsItOnStage()
    {
        SetupStage();
        var scene = new Scene2D();
        Scene2D.Goto(scene);
        Scene2D.Goto(scene);
        Assert.Same(Stage2D.I, scene.Parent);
        Assert.False(scene.IsDisposed);
    }

    [Fact]
    public void AStickyItemBelowTheViewIsPinnedWithItsBottomOnTheViewsBottomEdge()
    {
        SetupStage();
        var scroller = new Scroller { Width = 200, Height = 100, Direction = UISprite.DirectionEnum.Vertical };
        scroller.AddChild(new UISprite { Width = 200, Height = 300 });
        var sticky = new UISprite { Y = 150, Width = 200, Height = 30 };
        scroller.AddChild(sticky);
        Stage2D.I.AddChild(scroller);
        scroller.Sticky = sticky;

        scroller.UpdateBehaviours(0, true);
        // Its bottom at 150 + 30 is moved up to 100.
        Assert.Equal(-80, sticky.AnimY);
    }
}
