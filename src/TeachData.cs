/*
 * Keeps two first-run flags, one per mode, persisted in PlayerPrefs, and loads tutorial images for
 * the current mode from StreamingAssets into sprite lists. Each flag setter writes straight
 * through to PlayerPrefs, and Awake reads the flags back with true as the default when no key is
 * stored. BeginDownloadTeachImage skips loading when the mode's list already holds sprites, and in
 * both cases it ends by calling the supplied callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class TeachDataChangedParam : DataChangedParam
{
}

public class TeachData : DataManager<TeachData, TeachDataChangedParam>
{
	private bool firs_time_run_lbs;

	private bool firs_time_run_ar;

	public List<Sprite> Teach_Pic_LBS;

	public List<Sprite> Teach_Pic_AR;

	public bool FirstTimeRunLBS
	{
		get
		{
			return firs_time_run_lbs;
		}
		set
		{
			firs_time_run_lbs = value;
			PlayerPrefs.SetInt("FirsTimeRunLBS", firs_time_run_lbs ? 1 : 0);
		}
	}

	public bool FirstTimeRunAR
	{
		get
		{
			return firs_time_run_ar;
		}
		set
		{
			firs_time_run_ar = value;
			PlayerPrefs.SetInt("FirsTimeRunAR", firs_time_run_ar ? 1 : 0);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Assigning through the properties writes the values back, so both keys exist after the
		// first Awake.
		FirstTimeRunLBS = (1 == PlayerPrefs.GetInt("FirsTimeRunLBS", 1));
		FirstTimeRunAR = (1 == PlayerPrefs.GetInt("FirsTimeRunAR", 1));
		Teach_Pic_LBS = new List<Sprite>();
		Teach_Pic_AR = new List<Sprite>();
	}

	public void ClearTeachFlag()
	{
		FirstTimeRunLBS = true;
		FirstTimeRunAR = true;
	}

	public void BeginDownloadTeachImage(Action end)
	{
		StartCoroutine(Download(end));
	}

	private IEnumerator Download(Action end)
	{
		// The chosen list is filled in place, so the sprites land in the public field for that
		// mode.
		List<Sprite> pics = App.IsRunAR() ? Teach_Pic_AR : Teach_Pic_LBS;
		if (pics.Count > 0)
		{
			yield return null;
			if (end != null)
			{
				end();
			}
		}
		else
		{
			float time = Time.realtimeSinceStartup;
			string folder = App.IsRunAR() ? "TeachAR" : "TeachLBS";
			string root_url = string.Empty;
			if (Application.platform == RuntimePlatform.Android)
			{
				root_url = Application.streamingAssetsPath + "/" + folder + "/";
			}
			else
			{
				root_url = "file://" + Application.streamingAssetsPath + "/" + folder + "/";
			}
			List<string> pic_names = new List<string>();
			string list_file_url = root_url + "list.txt";
			UILog.Log("加载教学图片列表", list_file_url);
			UnityWebRequest uwr = UnityWebRequest.Get(list_file_url);
			yield return uwr.SendWebRequest();
			string error = uwr.WWWerror();
			if (string.IsNullOrEmpty(error))
			{
				MemoryStream ms = new MemoryStream(uwr.downloadHandler.data);
				StreamReader sr = new StreamReader(ms, true);
				string line = sr.ReadLine();
				// Reads names until the end or the first empty line; any names after an empty line
				// are ignored.
				while (!string.IsNullOrEmpty(line))
				{
					pic_names.Add(line);
					line = sr.ReadLine();
				}
				sr.Close();
				ms.Close();
			}
			uwr.Dispose();
			List<Texture2D> textures = new List<Texture2D>();
			for (int i = 0; i < pic_names.Count; i++)
			{
				string pic_url = root_url + pic_names[i];
				uwr = UnityWebRequest.Get(pic_url);
				yield return uwr.SendWebRequest();
				error = uwr.WWWerror();
				if (string.IsNullOrEmpty(error))
				{
					byte[] bytes = uwr.downloadHandler.data;
					Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false, true);
					tex.wrapMode = TextureWrapMode.Clamp;
					// Images that fail to decode are destroyed; markNonReadable drops the CPU-side
					// copy after upload.
					if (tex.LoadImage(bytes, markNonReadable: true))
					{
						textures.Add(tex);
					}
					else
					{
						UnityEngine.Object.Destroy(tex);
					}
				}
				else
				{
					UILog.Log("加载教学图片失败", pic_url, error);
				}
				uwr.Dispose();
			}
			// Sprites span the whole texture with a centred pivot. A failed list request leaves
			// pics empty, so the next call tries to load again.
			textures.ForEach(delegate(Texture2D tex)
			{
				pics.Add(Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f)));
			});
			yield return null;
			UILog.Log("加载教学图片结束", pics.Count, "用时", Time.realtimeSinceStartup - time);
			if (end != null)
			{
				end();
			}
		}
	}
}
