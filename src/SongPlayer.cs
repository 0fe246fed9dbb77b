/*
 * Plays one MP3 held in memory at a time. Play stops any earlier song, shows the first lyric page,
 * opens an NAudio WaveOut on the bytes and starts a half-second timer that picks the lyric page by
 * playback time. Stop disposes the output and both streams and detaches the stop handler first.
 * When a song ends by itself, SongEnded is raised after cleanup.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using NAudio.Wave;

using Songs.Models;

namespace Songs
{
    // Plays a song's mp3 as RandomWindow plays, and turns its lyrics in its own TextWindow to tekst2 at flip and tekst3 at flip2
    public class SongPlayer
    {
        public TextWindow TextWindow { get; private set; }
        private DispatcherTimer Fliptimer;
        private Sang mySang;
        private byte[] myTekst;
        private MemoryStream myStream;
        private WaveStream myMp3Stream;
        private WaveOut myWaveOut;

        public event EventHandler SongEnded;

        public SongPlayer(Window theOwner, Point? thePosition)
        {
            TextWindow = new TextWindow(theOwner);
            if (thePosition.HasValue)
            {
                TextWindow.Left = thePosition.Value.X;
                TextWindow.Top = thePosition.Value.Y;
            }
            TextWindow.Show();
            Fliptimer = new DispatcherTimer();
            // Every 500 ms, so a lyric switch can lag the audio by up to half a second.
            Fliptimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Fliptimer.Tick += Fliptimer_Tick;
        }

        public void Play(Sang theSang, byte[] theBytes)
        {
            Stop();
            mySang = theSang;
            myTekst = theSang.tekst;
            TextWindow.LoadText(myTekst);

            // The memory stream and MP3 reader are kept in fields because they must stay open
            // while WaveOut plays.
            myStream = new MemoryStream(theBytes);
            myMp3Stream = new Mp3FileReader(myStream);
            myWaveOut = new WaveOut();
            myWaveOut.PlaybackStopped += OnPlaybackStopped;
            myWaveOut.Init(myMp3Stream);
            myWaveOut.Play();
            Fliptimer.Start();
        }

        public void Stop()
        {
            // A null myWaveOut means nothing is playing, so calling Stop when idle does nothing.
            if (myWaveOut != null)
            {
                Fliptimer.Stop();
                // Detached before WaveOut.Stop, so a manual stop does not go through
                // OnPlaybackStopped and raise SongEnded.
                myWaveOut.PlaybackStopped -= OnPlaybackStopped;
                myWaveOut.Stop();
                myWaveOut.Dispose();
                myWaveOut = null;
                myMp3Stream.Dispose();
                myMp3Stream = null;
                myStream.Dispose();
                myStream = null;
            }
        }

        private void Fliptimer_Tick(object sender, EventArgs e)
        {
            double seconds = myMp3Stream.CurrentTime.TotalSeconds;
            byte[] tekst = mySang.tekst;
            // The later check overrides the earlier one. With flip 30 and flip2 60, second 45
            // shows tekst2 and second 70 shows tekst3. With flip left at 0, tekst2 shows from the
            // start.
            if (mySang.tekst2 != null && seconds >= mySang.flip)
            {
                tekst = mySang.tekst2;
            }
            if (mySang.tekst3 != null && seconds >= mySang.flip2)
            {
                tekst = mySang.tekst3;
            }
            // A reference comparison, so the text window is reloaded only when the page actually
            // changes.
            if (tekst != myTekst)
            {
                myTekst = tekst;
                TextWindow.LoadText(myTekst);
            }
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            // Cleanup runs before the event, so a handler can call Play again for the next song.
            Stop();
            SongEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
