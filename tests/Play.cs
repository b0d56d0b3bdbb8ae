using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state and GameEvents are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the example's scene, or an empty one, and runs frames as the example's host does.
/// </summary>
static class Play
{
    public static Scene Load(int seed = 1)
    {
        PlayerPrefs.DeleteAll();
        Scene scene = Scene.Load();
        scene.Director.Random = new System.Random(seed);
        return scene;
    }

    public static void Empty()
    {
        SceneManager.Register(1, () => { });
        SceneManager.LoadScene(1);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) { Engine.Frame(); }
    }

    public static Transform[] Objects(this Scene scene, string name) => scene.RoomObjects.Cast<Transform>().Where(t => t.name == name).ToArray();

    public static Rigidbody2D Body(this Scene scene) => scene.Player.GetComponent<Rigidbody2D>();

    public static void Place(this Scene scene, float x, float y)
    {
        scene.Player.transform.position = new Vector2(x, y);
        scene.Body().velocity = Vector2.zero;
    }
}
