/*
 * Captures the full screen as a JPG in a ScreenShot folder under persistentDataPath, keeping only
 * the newest capture on disk and its texture in memory. It then either shares the capture or saves
 * it to the photo album through NativeApp on Android and NativeAppIOS on iOS. take_screen_shot
 * must run before wx_share or save_screen_shot_album, because both return early while
 * last_screenshot_filepath is empty.
 */
using UnityEngine;
using System;
using System.IO;
using AndroidRuntimePermissions;

public class ScreenShot : MonoSingleton<ScreenShot>
{
	[Header("运行时")]
	public string screenshot_dir;
	public string last_screenshot_filepath;
	public Texture2D last_screenshot_texture;
    // Use this for initialization
    protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);

		screenshot_dir = Application.persistentDataPath + "/ScreenShot";
		Directory.CreateDirectory(screenshot_dir);
	}

	void DeleteAllScreenshotFiles()
	{
		// Appending a slash makes GetDirectoryName return the folder itself, not its parent.
		string directorypath = Path.GetDirectoryName(screenshot_dir + "/");
		if (Directory.Exists(directorypath))
		{
			DirectoryInfo dir = new DirectoryInfo(directorypath);
			FileInfo[] files = dir.GetFiles("*", SearchOption.TopDirectoryOnly);
			for (int i = 0; i < files.Length; i++)
			{
				//文件名//扩展
				if (files[i].Name.EndsWith(".png") || files[i].Name.EndsWith(".jpg"))
				{
					string path = directorypath + @"/" + files[i].Name;
					//删除文件
					File.Delete(path);
					UILog.Log("删旧截图", path);
				}
			}
		}
		// Clearing the path turns sharing and album saving into no-ops until a new capture has
		// been written.
		last_screenshot_filepath = string.Empty;
	}

	public void take_screen_shot()
	{
		if (null != this.last_screenshot_texture)
		{
			// Destroying the previous texture keeps only one screenshot texture alive at a time.
			Destroy(this.last_screenshot_texture);
			this.last_screenshot_texture = null;
		}

		DeleteAllScreenshotFiles();

		int width = Screen.width;
		int height = Screen.height;
		Texture2D jietu = new Texture2D(width, height, TextureFormat.RGB24, false);
		jietu.ReadPixels(new Rect(0, 0, jietu.width, jietu.height), 0, 0);
		jietu.Apply();
		this.last_screenshot_texture = jietu;
		byte[] imagebytes = jietu.EncodeToJPG();
		// ToFileTime gives a new number for each capture, so the file name changes every time.
		this.last_screenshot_filepath = $"{screenshot_dir}/screenshot_{DateTime.Now.ToFileTime().ToString()}.jpg";
		File.WriteAllBytes(this.last_screenshot_filepath, imagebytes);
		UILog.Log("截图成功", this.last_screenshot_filepath, imagebytes.Length);
	}

	public void wx_share(bool to_friend_circle)
	{
		if (MonoSingleton<NativeApp>.Instance.IsWXInstalled2())
		{
			if (string.IsNullOrEmpty(this.last_screenshot_filepath))
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				MonoSingleton<NativeApp>.Instance.ShareImage(this.last_screenshot_filepath, to_friend_circle);
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				MonoSingleton<NativeAppIOS>.Instance.ShareImage(this.last_screenshot_filepath, to_friend_circle);
			}
		}
	}

	public void TakeScreenAndSaveAlbum(Action<bool> callback = null)
	{
		take_screen_shot();
		save_screen_shot_album(callback);
	}

	public void save_screen_shot_album(Action<bool> callback = null)
	{
		if (string.IsNullOrEmpty(this.last_screenshot_filepath))
		{
			// Returns without calling the callback when nothing has been captured.
			return;
		}
		if (Application.platform == RuntimePlatform.Android)
		{//Android
			bool success = false;
			MonoSingleton<AndroidPermissionHelper>.Instance.AskStoragePermissions();
			AndroidPermissionState WRITE_STORAGE_state = MonoSingleton<AndroidPermissionHelper>.Instance.datas[MonoSingleton<AndroidPermissionHelper>.Instance.WRITE_STORAGE];
			// Saving runs only if the storage write permission reads Granted right after the
			// request; otherwise the callback receives false.
			if (Permission.Granted == WRITE_STORAGE_state.State)
			{
				success = MonoSingleton<NativeApp>.Instance.saveImageToPhotoAlbum(this.last_screenshot_filepath);
			}
			if (null != callback)
			{
				callback(success);
			}
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{//IOS
			// On iOS the callback is passed on to the native save rather than called here.
			MonoSingleton<NativeAppIOS>.Instance.saveImageToPhotoAlbum(this.last_screenshot_filepath, callback);
		}
		else
		{
			// Other platforms, such as the editor, report success without saving anything.
			if (null != callback)
			{
				callback(true);
			}
		}
	}
}
