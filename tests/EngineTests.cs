/*
 * Tests that drive single engine parts directly: the platform clock across pauses, animation delay
 * and cloning, the camera matrix, particle-system moves, command lookup, BodyMovin parsing, label
 * measurement with a registered test font, and image cropping from a PNG header. The Stage2D
 * collection makes xUnit run these one at a time alongside other Stage2D tests, as they set shared
 * statics such as Stage2D, Font.fontCache and Font.DefaultFace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Velleza;
using Xunit;

/// <summary>The engine's parts on their own: clock, animations, camera, text, images, commands.</summary>
[Collection("Stage2D")]
public class EngineTests
{
    /// <summary>
    /// A font under the face "enginetest": size 32, lines 40 high, spaces 10 wide, and a, b, c, d
    /// each 20 wide.
    /// </summary>
    static void RegisterTestFont()
    {
        var font = new Font { glyphMap = new Map<int, Glyph>(), size = 32, lineHeight = 40, spaceWidth = 10 };
        foreach (var c in "abcd")
            font.glyphMap[c] = new Glyph(new Texture2D { width = 20, drawWidth = 20 }, 20, 20, c);
        // A later registration under the same face replaces this one in the shared cache.
        Font.fontCache["enginetest"] = font;
    }

    [Fact]
    public void TimeSpentPausedIsLeftOutOfTheGameClock()
    {
        var game = new Game();
        Platform.Tick(game, false);
        var before = Platform.GetTimer();

        // The device stops the frames while paused.
        Platform.Pause();
        Thread.Sleep(500);
        Platform.Resume();
        for (var i = 0; i < 20; i++)
            Platform.Tick(game, false);
        // 0 to 250 ms allows for the 20 frames' own time while leaving out the 500 ms spent
        // paused.
        Assert.InRange(Platform.GetTimer() - before, 0, 250);

        // Frames that go on while paused add nothing either, and the clock does not go back.
        before = Platform.GetTimer();
        Platform.Pause();
        for (var i = 0; i < 25; i++)
        {
            Platform.Tick(game, false);
            Thread.Sleep(20);
        }
        Platform.Resume();
        for (var i = 0; i < 20; i++)
            Platform.Tick(game, false);
        // The 25 paused frames take about 500 ms, so a gain under 250 ms shows they were left out,
        // and the lower bound of 0 shows the clock did not go back.
        Assert.InRange(Platform.GetTimer() - before, 0, 250);
    }

    [Fact]
    public void ADelayedAnimationWaitsForItsFirstKeyAndACloneHasTimelinesOfItsOwn()
    {
        Stage2D.Setup(new Point2D(1440, 960));
        var animation = new Animation().Delay(500);
        // X goes from 0 at 100 ms to 10 at 200 ms.
        animation.AddTimeline("X").Key1(100, 0).Key1(200, 10);

        // 550 ms lies after the delay but before the first key at 100 + 500.
        var sprite = new Sprite2D { X = 5 };
        var playing = new AnimationBehaviour(animation, null, 1, null);
        sprite.AddBehaviour(playing);
        // 550 ms is 50 ms into the timeline after the 500 ms delay, before its first key, so X
        // keeps the sprite's own 5.
        playing.Update(550);
        Assert.Equal(5, sprite.X);

        // Only the clone gets a delay of 0 and a Y timeline; the single timeline left on the
        // original shows the two do not share them.
        var clone = animation.Clone().Delay(0);
        clone.AddTimeline("Y").Key1(0, 7);
        Assert.Single(animation.Timelines);

        // Halfway between the keys with the clone's own delay of 0.
        sprite = new Sprite2D { X = 1 };
        playing = new AnimationBehaviour(clone, null, 1, null);
        sprite.AddBehaviour(playing);
        // At 150 ms with no delay, X is halfway from 0 to 10, so 5, while Y is past its only key
        // and holds 7.
        playing.Update(150);
        Assert.Equal(5, sprite.X);
        Assert.Equal(7, sprite.Y);
    }

    [Fact]
    public void CameraMatrixFollowsTheOffsetAndTheScale()
    {
        Stage2D.Setup(new Point2D(1440, 960));
        Stage2D.I.Resize(1440, 960);
        var camera = new Camera2D { x = 10 };
        // At scale 1 the translation is the negated camera x: 10 gives -10.
        Assert.Equal(-10, camera.getMatrix(1, 1).tx);

        camera.OffsetX = 5;
        Assert.Equal(-15, camera.getMatrix(1, 1).tx);
        // The offset adds to x and the first argument scales the sum: (10 + 5) × 2 gives -30.
        Assert.Equal(-30, camera.getMatrix(2, 1).tx);
    }

    [Fact]
    public void AMoveBehaviourMovesTheParticleSystemItNames()
    {
        var particles = new ParticleSprite();
        particles.Systems.Add(new ParticleSprite.ParticleSystem());
        // System = 1 names the system at index 1; adding the behaviour alone, without an update,
        // must place it at Source, and index 0 must stay at the origin.
        particles.AddBehaviour(new ParticleSystemMoveBehaviour { System = 1, Source = new Point2D(10, 20), Target = new Point2D(30, 40) });

        Assert.Equal(10, particles.Systems[1].Position.X);
        Assert.Equal(20, particles.Systems[1].Position.Y);
        Assert.Equal(0, particles.Systems[0].Position.X);
    }

    [Fact]
    public void AnUnknownCommandIsIgnoredWithADefaultPackage()
    {
        // Passes only if looking up a command that does not exist throws nothing.
        Context.defaultPackage = "Velleza.";
        try
        {
            Context.execute("NoSuchCommand");
        }
        finally
        {
            // Restored in finally so later tests see no default package, even on failure.
            Context.defaultPackage = null;
        }
    }

    [Fact]
    public void BodyMovinParsesAShapeThatHasNoItems()
    {
        // The "rc" shape has no "it" items; the test passes if parsing throws nothing.
        new BodyMovin().Parse("{\"assets\":[],\"layers\":[{\"shapes\":[{\"ty\":\"rc\"},{\"ty\":\"gr\",\"it\":[{\"ty\":\"fl\"}]}]}]}");
    }

    [Fact]
    public void AMultilineLabelKeepsALineOfBlanksBetweenTwoBreaks()
    {
        RegisterTestFont();
        var label = new Label { Face = "enginetest", Multiline = true, Text = "ab\n  \ncd" };
        // Three lines of 40 give 120; the middle line of two spaces still counts as a line.
        Assert.Equal(120, label.TextHeight);
    }

    [Fact]
    public void ALabelOnTheDefaultFaceMeasuresItsTextWhenFittedOrMarkedBeforeItsFirstRebuild()
    {
        RegisterTestFont();
        Font.DefaultFace = "enginetest";
        try
        {
            // "abcd" is 80 wide at size 32, so 100 fits it at size 40.
            var fitted = new Label { Width = 100, FitToWidth = true, Text = "abcd" };
            Assert.Equal(100, fitted.TextWidth);
            Assert.Equal(40, fitted.Size);

            var marked = new Label { Text = "abcd" };
            // Marking textures before any rebuild must still measure "abcd" as 4 × 20 = 80 at size
            // 32.
            marked.MarkTextures(new HashSet<Texture2D>());
            Assert.Equal(80, marked.TextWidth);
        }
        finally
        {
            Font.DefaultFace = null;
        }
    }

    [Fact]
    public void ACroppedImageKeepsItsCropWhenItsContentIsRebuiltAgain()
    {
        // A PNG's signature and header: 64 x 32 pixels.
        var file = Path.Combine(AppContext.BaseDirectory, "assets", "test/crop.png");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13,
            (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 64, 0, 0, 0, 32 });
        // Src names the file without its extension; the natural size must be the crop's 10 by 20,
        // not the file's 64 by 32.
        var image = new Image { Src = "test/crop", CropRect = "0,0,10,20" };

        image.RebuildContent();
        Assert.Equal(10, image.GetNaturalWidth());
        // A second rebuild must not fall back to the full image size.
        image.RebuildContent();
        Assert.Equal(10, image.GetNaturalWidth());
        Assert.Equal(20, image.GetNaturalHeight());
    }
}
