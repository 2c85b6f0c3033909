using UnityEngine;
using Xunit;

public class EffectsTests : LaunchTest
{
    /// <summary>The effect under an inactive root, so that its fields are set before it wakes.</summary>
    static T Effect<T>() where T : MonoBehaviour
    {
        GameObject root = new GameObject("root");
        root.SetActive(false);
        GameObject go = LaunchScene.Child(typeof(T).Name, root);
        go.AddComponent<Renderer>();
        return go.AddComponent<T>();
    }

    static Material Run(MonoBehaviour effect)
    {
        effect.transform.parent.gameObject.SetActive(true);
        Host.RunFrame();
        Host.RunFrame();
        return effect.GetComponent<Renderer>().material;
    }

    [Fact]
    public void ScrollTextureMovesDownBySpeed()
    {
        AnimationScrollTexture scroll = Effect<AnimationScrollTexture>();
        scroll.Speed = 2;
        Vector2 offset = Run(scroll).mainTextureOffset;
        Assert.Equal(0, offset.x);
        Assert.Equal(-Time.time * 2, offset.y, 5);
    }

    [Fact]
    public void ReverseScrollTextureMovesRightBySpeed()
    {
        ReverseScrollTexture scroll = Effect<ReverseScrollTexture>();
        scroll.Speed = 3;
        Vector2 offset = Run(scroll).mainTextureOffset;
        Assert.Equal(Time.time * 3, offset.x, 5);
        Assert.Equal(0, offset.y);
    }

    [Fact]
    public void SpriteSheetShowsTheFrameOfTheTime()
    {
        AnimationSpriteSheet sheet = Effect<AnimationSpriteSheet>();
        Material material = Run(sheet);
        // With fps sprites a second, the wait ends on a frame whose sprite index, counted modulo
        // 8, is 5. The expected scale of 0.25 by 0.5 makes each sprite a quarter of the texture
        // wide and half of it high.
        RunUntil(() => (int)(Time.time * sheet.fps) % 8 == 5);
        Assert.Equal(new Vector2(0.25f, 0), material.GetTextureOffset("_MainTex"));
        Assert.Equal(new Vector2(0.25f, 0.5f), material.GetTextureScale("_MainTex"));
    }

    [Fact]
    public void DeadTimeDestroysItsObjectAfterDeadTime()
    {
        DeadTime dead = Effect<DeadTime>();
        dead.deadTime = 0.3f;
        GameObject go = dead.gameObject;
        go.transform.parent.gameObject.SetActive(true);
        do
        {
            Host.RunFrame();
            // A destroyed object compares equal to null through the stub's == operator, so each
            // frame checks that the object lives while Time.time is under 0.3 and is gone after
            // that. Running on to 0.35 covers the frame where it dies.
            Assert.Equal(Time.time < 0.3f, go != null);
        }
        while (Time.time < 0.35f);
    }
}
