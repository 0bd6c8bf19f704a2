/*
 * Loads two embedded PNG brand images into textures on first request and keeps them in a static
 * cache keyed by asset name. Dispose destroys every cached texture and empties the cache. The file
 * also defines an event argument type that carries a changed value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ConfigurationManager
{
	internal static class SoltafenBrandAssets
	{
		private static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

		internal static Texture2D Get(string asset)
		{
			if (Cache.TryGetValue(asset, out var value))
			{
				return value;
			}
			// Only these two keys map to resources; any other key returns null without being
			// cached.
			string resource = asset == "soltafen-raven" ? "Logo" : asset == "discord-mark" ? "Discord" : null;
			if (resource == null)
			{
				return null;
			}
			try
			{
				using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SOLTAFEN.Brand." + resource + ".png");
				if (stream == null)
				{
					throw new FileNotFoundException("Embedded SOLTAFEN " + resource);
				}
				using MemoryStream memoryStream = new MemoryStream();
				stream.CopyTo(memoryStream);
				// The 2x2 size is a placeholder, since LoadImage resizes the texture to the PNG's
				// dimensions.
				value = new Texture2D(2, 2, TextureFormat.RGBA32, false)
				{
					name = "SOLTAFEN " + resource,
					hideFlags = HideFlags.HideAndDontSave
				};
				value.filterMode = FilterMode.Bilinear;
				value.wrapMode = TextureWrapMode.Clamp;
				MethodInfo method = typeof(ImageConversion).GetMethod("LoadImage", new[]
				{
					typeof(Texture2D),
					typeof(byte[]),
					typeof(bool)
				});
				// The final true makes the texture non-readable after upload.
				if (method == null || !(bool)method.Invoke(null, new object[] { value, memoryStream.ToArray(), true }))
				{
					throw new InvalidDataException("SOLTAFEN " + resource + " PNG");
				}
			}
			catch (Exception ex)
			{
				// Unity's bool conversion is false for null or destroyed objects.
				if (value)
				{
					UnityEngine.Object.Destroy(value);
				}
				value = null;
				Debug.LogWarning("Hugin's Desk asset unavailable: " + ex.Message);
			}
			// A failed load is cached as null, so later calls return null without retrying.
			Cache[asset] = value;
			return value;
		}

		internal static void Dispose()
		{
			foreach (Texture2D value in Cache.Values)
			{
				if (value)
				{
					UnityEngine.Object.Destroy(value);
				}
			}
			Cache.Clear();
		}
	}
	public sealed class ValueChangedEventArgs<TValue> : EventArgs
	{
		public TValue NewValue { get; }

		public ValueChangedEventArgs(TValue newValue)
		{
			NewValue = newValue;
		}
	}
}
