/*
 * Editor helpers on a singleton, run from its Inspector context menu: one writes the eight
 * button-state background textures of the assigned skin to PNG files, the other walks the
 * transform tree under this object depth-first.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 调试用
/// </summary>
public class UIDebug : MonoSingleton<UIDebug>
{
    // 默认的GUISkin
    public GUISkin skin;

    /////////////////////////////////////////////////////////////////////////////////////////////////
    // 基本

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    // 工具函数

    /// <summary>
    /// 获取UI预制中用到的图片
    /// </summary>
    [ContextMenu("GetGUISkinImage")]
    void GetButtonImage()
    {
        // Null textures are skipped, so a state without a background writes no file.
        System.Action<string, Texture2D> action = (name, tex) =>
        {
            if (null != tex)
            {
                var data = tex.GetRawTextureData();
                // The raw bytes go into a fresh texture of the same size and format without
                // mipmaps, and that copy is what gets encoded; reading raw data needs a readable
                // source texture.
                var new_tex = new Texture2D(tex.width, tex.height, tex.format, false);
                new_tex.LoadRawTextureData(data);
                // Files land in the _LBS folder under the data path, e.g.
                // button.hover.background.png; WriteAllBytes does not create that folder.
                System.IO.File.WriteAllBytes(Application.dataPath + "/_LBS/" + name + ".png", new_tex.EncodeToPNG());
            }
        };
        action("button.normal.background", skin.button.normal.background);
        action("button.hover.background", skin.button.hover.background);
        action("button.active.background", skin.button.active.background);
        action("button.focused.background", skin.button.focused.background);
        action("button.onNormal.background", skin.button.onNormal.background);
        action("button.onHover.background", skin.button.onHover.background);
        action("button.onActive.background", skin.button.onActive.background);
        action("button.onFocused.background", skin.button.onFocused.background);
    }

    /// <summary>
    /// 设置默认Button图片到UI预制
    /// </summary>
    [ContextMenu("SetButtonImage")]
    void SetButtonImage()
    {
        // Assigned after its declaration so the lambda can call itself.
        System.Action<Transform> set = null;
        set = (root) =>
        {
            // 如果有Button, 只处理Button
            Debug.LogError(root);
            var btn = root.GetComponentInChildren<Button>(true);
            if (null != btn && null != btn.image)
            {
                var state = btn.spriteState;
            }

            // Children are visited last to first, each one recursing before the next.
            for (int i = root.childCount - 1; i >= 0; --i)
            {
                set(root.GetChild(i));
            }
        };

        set(this.transform);
    }
}
