/*
 * Detects the CPU core count and top clock speed on the first read of Info, then caches the
 * result. Each value has an Android reader that parses /sys/devices/system/cpu and a Unity
 * SystemInfo reader, and both are handed to Utils.SequencedTrials with the Android reader first.
 * The count must be filled before the frequency, because the frequency reader loops over CPUCount.
 */
using System;
using System.Linq;
using System.IO;
using UnityEngine;

public static class CPUInfo
{
	public class InfoData
	{
		public int CPUCount;
		public long CPUFreqHz;
	}

	private static InfoData info = null;
	public static InfoData Info
	{
		get
		{
			if (info == null)
			{
				info = new InfoData();
				Utils.SequencedTrials(
					info,
					GetCPUCountAndroidSpecific,
					GetCPUCountUnity);
				Utils.SequencedTrials(
					info,
					GetCPUFreqAndroidSpecific,
					GetCPUFreqUnity);
			}
			return info;
		}
	}

	public static void PrintCPUInfo()
	{
		var _ = Info;
	}

	private static bool GetCPUCountAndroidSpecific(InfoData info)
	{
		var subItems = Directory.GetFiles("/sys/devices/system/cpu")
                   		.Select(Path.GetFileNameWithoutExtension)
            			.ToArray();
		// Only names that are "cpu" followed by an integer are counted, so cpu0 to cpu7 gives 8
		// while cpufreq or cpuidle fail the parse.
		var cpus = subItems.Where(x => x.ToLower().StartsWith("cpu")).ToArray();
		var count = 0;
		for (var i = 0; i < cpus.Length; ++i)
		{
			var cpu = cpus[i];
			if (cpu.Length > 3)
			{
				var numberString = cpu.Substring(3);
				int num;
				if (int.TryParse(numberString, out num))
				{
					count++;
				}
			}
		}
		info.CPUCount = count;
		return info.CPUCount > 0;
	}

	private static bool GetCPUCountUnity(InfoData info)
	{
		info.CPUCount = SystemInfo.processorCount;
		return true;
	}

	private static bool GetCPUFreqAndroidSpecific(InfoData info)
	{
		var maxFreq = 0;
		for (var i = 0; i < info.CPUCount; ++i)
		{
			var path = string.Format("/sys/devices/system/cpu/cpu{0}/cpufreq/cpuinfo_max_freq", i);
			var freqString = File.ReadAllText(path).Trim();
			int freq;
			if (int.TryParse(freqString, out freq))
			{
				maxFreq = Mathf.Max(maxFreq, freq);
			}
		}
		// Example: 2016000 kHz becomes 2016000000 Hz.
		info.CPUFreqHz = maxFreq * 1000L; // kHz to Hz
		return true;
	}

	private static bool GetCPUFreqUnity(InfoData info)
	{
		info.CPUFreqHz = SystemInfo.processorFrequency * 1000000L; // Mhz to Hz
		return true;
	}
}
