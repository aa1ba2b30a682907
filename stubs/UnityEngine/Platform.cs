// Stand-in for Unity's engine (UnityEngine): time, input, the log, the application and the platform.
// Input is state that the host sets; platform calls hold state and do nothing else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }

		/// <summary>The fixed step of each frame; the host may set it.</summary>
		public static float deltaTime { get; set; } = 0.05f;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Engine.output.WriteLine(message);
		}

		public static void LogError(object message)
		{
			string text = "ERROR: " + message;
			Engine.errors.Add(text);
			Engine.output.WriteLine(text);
		}
	}

	public enum RuntimePlatform { LinuxPlayer = 13 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static int targetFrameRate { get; set; }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>The host sets where the player's files are kept.</summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");

		/// <summary>Takes effect at the end of the frame, as Unity's does.</summary>
		public static void LoadLevel(string name)
		{
			Engine.CheckScene(name);
			Engine.pendingLevel = name;
		}

		/// <summary>The game is paused and then quits, as a phone's player tells it.</summary>
		public static void Quit()
		{
			Engine.SendToAll("OnApplicationPause", true);
			Engine.SendToAll("OnApplicationQuit");
			Engine.quitRequested = true;
		}
	}

	public enum iPhoneNetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaWiFiNetwork = 2 }

	public static class iPhoneSettings
	{
		public static iPhoneNetworkReachability internetReachability
		{
			get { return (iPhoneNetworkReachability)Application.internetReachability; }
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The host may set it; by default it is made from the machine's and user's names, the same
		/// from run to run.
		/// </summary>
		public static string deviceUniqueIdentifier { get; set; } =
			Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
	}

	/// <summary>The Android bridge: this stand-in's device answers a setting's value with its own id.</summary>
	public class AndroidJavaObject
	{
		public T Call<T>(string methodName, params object[] args) { return (T)Answer(typeof(T), methodName); }
		public T CallStatic<T>(string methodName, params object[] args) { return (T)Answer(typeof(T), methodName); }
		public T GetStatic<T>(string fieldName) { return (T)Answer(typeof(T), fieldName); }

		static object Answer(Type type, string name)
		{
			if(type == typeof(string))
				return SystemInfo.deviceUniqueIdentifier;
			return type == typeof(AndroidJavaObject) ? new AndroidJavaObject() : null;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}

	public enum KeyCode { None = 0, Escape = 27, B = 98, Z = 122 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>State that the host sets with the Set methods; a press is "down" for one frame; no touches, the host presses with the mouse.</summary>
	public static class Input
	{
		static Vector3 mouse;
		static bool pressed, wasPressed, pressedDown;
		static readonly Touch[] touchList = new Touch[0];
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysThisFrame = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get { return mouse; } }
		public static Touch[] touches { get { return touchList; } }
		public static int touchCount { get { return touchList.Length; } }
		public static bool anyKeyDown { get { return keysThisFrame.Count > 0 || pressedDown; } }

		public static bool GetMouseButton(int button) { return button == 0 && pressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && pressedDown; }
		public static bool GetKeyDown(KeyCode key) { return keysThisFrame.Contains(key); }
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }

		public static void SetMouse(Vector3 position, bool buttonPressed)
		{
			mouse = position;
			pressed = buttonPressed;
		}

		public static void PressKey(KeyCode key) { keysDown.Add(key); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		internal static void BeginFrame()
		{
			pressedDown = pressed && !wasPressed;
			keysThisFrame.Clear();
			keysThisFrame.UnionWith(keysDown);
			keysDown.Clear();
		}

		internal static void EndFrame()
		{
			wasPressed = pressed;
		}

		internal static void Reset()
		{
			mouse = Vector3.zero;
			pressed = wasPressed = pressedDown = false;
			keysDown.Clear();
			keysThisFrame.Clear();
			axes.Clear();
		}
	}

	/// <summary>Kept in a file in Application.persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if(values == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = new Dictionary<string, string>();
					if(File.Exists(loadedFrom))
					{
						foreach(string line in File.ReadAllLines(loadedFrom))
						{
							int eq = line.IndexOf('=');
							if(eq > 0)
								values[line.Substring(0, eq)] = line.Substring(eq + 1);
						}
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static int GetInt(string key)
		{
			return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : 0;
		}

		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	/// <summary>
	/// Loads a data file from the Resources folder beside the program as a TextAsset, or a prefab that
	/// the host registered; other names are missing art and give a blank object or sprite of that name.
	/// </summary>
	public static class Resources
	{
		public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			if(Engine.prefabs.TryGetValue(path, out Object prefab))
				return prefab;
			string dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			if(file != null)
			{
				byte[] bytes = File.ReadAllBytes(file);
				return new TextAsset { name = Path.GetFileName(path), bytes = bytes, text = System.Text.Encoding.UTF8.GetString(bytes) };
			}
			return Engine.RegisterPrefab(path, go => { });
		}

		/// <summary>A sprite by name is a blank one, the same for each load of that name.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if(systemTypeInstance != typeof(Sprite))
				return Load(path);
			if(!Engine.sprites.TryGetValue(path, out Sprite sprite))
			{
				sprite = Sprite.Create(new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f);
				sprite.name = path;
				Engine.sprites[path] = sprite;
			}
			return sprite;
		}
	}
}
