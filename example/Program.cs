// The start: builds the scene, then runs its frames in real time while it reads the example's commands from
// standard input (see README.md), until the input ends or the app quits.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		public static void Main()
		{
			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			Scene.Build();
			var clock = Stopwatch.StartNew();
			float resumeAt = 0.25f, endAt = float.MaxValue;
			string screen = null;
			while (Engine.Running && Time.time < endAt)
			{
				while (Time.time >= resumeAt && lines.TryTake(out string line))
				{
					string[] words = line.Trim().Split(' ');
					try
					{
						if (words[0] == "wait") resumeAt = Time.time + float.Parse(words[1], CultureInfo.InvariantCulture);
						else if (!Scene.Run(line)) Engine.Log("unknown command: " + line);
					}
					catch (Exception e)
					{
						Engine.Log("bad command: " + line + " (" + e.Message + ")");
					}
				}
				if (lines.IsCompleted && endAt == float.MaxValue && Time.time >= resumeAt) endAt = Time.time + 1f;
				Engine.Frame();
				string now = Scene.ScreenLine();
				if (now != screen) Engine.Log(screen = now);
				int sleep = (int)(Time.time * 1000 - clock.ElapsedMilliseconds);
				if (sleep > 0) Thread.Sleep(sleep);
			}
		}
	}
}
