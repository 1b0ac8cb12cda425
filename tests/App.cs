// Starts the scene that example/ builds, in a fresh state (as a new process of the app would have), and runs
// its frames; tests send the example's commands and read what the app ran in the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class App
	{
		/// <summary>
		/// Filled once per test run, on the first App built, so every later App goes back to the
		/// values a fresh process starts with.
		/// </summary>
		static Dictionary<FieldInfo, object> s_initial;
		public readonly string DataPath;

		public App(string dataPath = null, bool warmUp = true)
		{
			RestoreStatics();
			Engine.Reset();
			Vuforia.VuforiaStandIn.Reset();
			AndroidRuntimePermissions.Reset();
			NativeGallery.Reset();
			NativeShare.Reset();
			OneSignal.Reset();
			UnityEngine.Purchasing.UnityPurchasing.Reset();
			Firebase.Auth.FirebaseAuth.Reset();
			Firebase.Database.FirebaseDatabase.Reset();
			Facebook.Unity.FB.Reset();
			Engine.Output = TextWriter.Null;
			// Each App gets a new empty folder unless a path is given; passing an earlier App's
			// DataPath acts like a restart that keeps the saved files.
			DataPath = dataPath ?? Directory.CreateTempSubdirectory("app").FullName;
			Application.persistentDataPath = DataPath;
			Scene.Build();
			// A quarter second of game time; tests that must see the very first frame pass warmUp
			// false.
			if (warmUp) Engine.Run(0.25f);
		}

		/// Static fields back to their first values, as in a new process (the statics live as long as the test run).
		static void RestoreStatics()
		{
			Assembly[] assemblies = { typeof(Scene).Assembly, typeof(CloudRecoEventHandler).Assembly, typeof(Engine).Assembly };
			// Constants and readonly fields are left out, since they cannot be set back; open
			// generic types are left out because their statics cannot be read without type
			// arguments.
			IEnumerable<FieldInfo> fields = assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral && !f.IsInitOnly);
			if (s_initial == null)
			{
				s_initial = new Dictionary<FieldInfo, object>();
				foreach (FieldInfo f in fields)
				{
					// Runs the static constructor first, so the recorded value is the one its
					// initialiser sets.
					System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(f.DeclaringType.TypeHandle);
					s_initial[f] = f.GetValue(null);
				}
			}
			// Only the field is set back: an object it points to keeps any changes a test made to
			// it.
			foreach (var pair in s_initial) pair.Key.SetValue(null, pair.Value);
		}

		public UniWebView WebView { get { return Scene.WebView; } }
		public List<string> Scripts { get { return Scene.WebView.Scripts; } }

		public void Send(params string[] lines)
		{
			// Every line must be accepted by the scene; all lines go in before a single frame
			// runs.
			foreach (string line in lines) Assert.True(Scene.Run(line), line);
			Engine.Frame();
		}

		public void Run(float seconds) { Engine.Run(seconds); }

		/// Runs frames (game time goes faster than real time) until the page got a script that starts with the prefix.
		public string WaitScript(string prefix, int count = 1)
		{
			// count is 1-based: count 2 waits for, and returns, the second matching script.
			WaitFor(() => Scripts.Count(s => s.StartsWith(prefix)) >= count, "no script " + prefix);
			return Scripts.Where(s => s.StartsWith(prefix)).ElementAt(count - 1);
		}

		public void WaitFor(Func<bool> condition, string failure = "condition not met")
		{
			// Ten seconds of real time; on failure every script the page got is listed.
			var until = DateTime.UtcNow.AddSeconds(10);
			while (!condition())
			{
				if (DateTime.UtcNow > until) throw new Xunit.Sdk.XunitException(failure + " in:\n" + string.Join("\n", Scripts));
				Engine.Frame();
				// Gives threads outside the frame loop, such as a test server, time to answer.
				Thread.Sleep(2);
			}
		}

		public bool Has(string script) { return Scripts.Contains(script); }
	}
}
