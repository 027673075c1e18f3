/*
 * Loads binary assets from the assembly's SyvaVel.Art resources and turns them into frozen WPF
 * images, a window icon and volume-scaled sound. Images are decoded once and kept in a static
 * cache by key. AudioSamples plays one sample at a time, stopping the previous one before it
 * starts the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Resources;
namespace SyvaVel {
  static class ArtCatalog {
    static readonly ResourceManager Data = new ResourceManager("SyvaVel.Art",
      typeof(ArtCatalog).Assembly);
    /// <summary>
    /// Only successful decodes are stored, so a missing key is looked up in the resources again on
    /// every call.
    /// </summary>
    static readonly Dictionary<string, BitmapSource> Cache =
      new Dictionary<string, BitmapSource>();
    public static byte[] Bytes(string name) {
      return (byte[])Data.GetObject(name);
    }
    public static string Description(string pack) {
      return Data.GetString("about-" + pack);
    }
    public static BitmapSource Get(string key) {
      BitmapSource image = TryGet(key);
      if (image == null) throw new InvalidDataException("Отсутствует изображение " + key);
      return image;
    }
    public static BitmapSource TryGet(string key) {
      BitmapSource image;
      if (Cache.TryGetValue(key, out image)) return image;
      // ResourceManager.GetObject returns null for an unknown name, and that null becomes TryGet's
      // result, which Get turns into an InvalidDataException.
      byte[] bytes = Bytes(key);
      if (bytes == null) return null;
      using (MemoryStream ms = new MemoryStream(bytes)) {
        BitmapImage bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad reads the whole stream during EndInit, which is why the MemoryStream can be
        // disposed when the using block ends. Freeze makes the bitmap read-only so it can be used
        // from other threads.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = ms;
        bitmap.EndInit();
        bitmap.Freeze();
        image = bitmap;
      }
      Cache[key] = image;
      return image;
    }
    public static Icon Icon() {
      using (var ms = new MemoryStream(Bytes("app-ico")))
      using (var ico = new Icon(ms, 32, 32)) return (Icon)ico.Clone();
    }
  }
  sealed class AudioSamples : IDisposable {
    SoundPlayer player;
    MemoryStream stream;
    public void Play(string channel, int volume) {
      Stop();
      if (volume <= 0) return;
      // Scaling works on a copy of the resource bytes. The loop skips a 44-byte WAV header and
      // treats the rest as 16-bit little-endian samples: a sample of 1000 at volume 50 becomes
      // 500, and volume 100 leaves it unchanged.
      byte[] wav = (byte[])ArtCatalog.Bytes("audio-" + channel).Clone();
      for (int i = 44; i + 1 < wav.Length; i += 2) {
        short sample = (short)(wav[i] | (wav[i + 1] << 8));
        sample = (short)((sample * volume) / 100);
        wav[i] = (byte)sample;
        wav[i + 1] = (byte)(sample >> 8);
      }
      // The stream is kept in a field because the player reads from it, and Stop disposes both. If
      // loading or playing fails, they are released at once.
      stream = new MemoryStream(wav, false);
      player = new SoundPlayer(stream);
      try { player.Load(); player.Play(); }
      catch (InvalidOperationException) { Stop(); }
      catch (TimeoutException) { Stop(); }
    }
    public void Stop() {
      if (player != null) { player.Stop(); player.Dispose(); player = null; }
      if (stream != null) { stream.Dispose(); stream = null; }
    }
    public void Dispose() { Stop(); }
  }
}
