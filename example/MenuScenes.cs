/*
 * Builds the main-menu scene, one camera and a document with MainMenu on a 320 by 180 blank
 * backdrop. Camera also serves HarborScene.
 */
using UnityEngine;
using static SceneKit;

public static class MenuScenes
{
    public static GameObject Camera(Vector3 position, float size = 5f)
    {
        // The camera's z is forced to -10 whatever position.z holds.
        var go = Obj("Main Camera", new Vector3(position.x, position.y, -10f));
        go.tag = "MainCamera";
        go.AddComponent<Camera>().orthographicSize = size;
        return go;
    }

    public static void BuildMainMenu()
    {
        Camera(Vector3.zero);
        var menu = Obj("MainMenu", Vector3.zero);
        Document(menu, null);
        menu.AddComponent<MainMenu>().Set("backdrop", Blank(320, 180).texture);
    }
}
