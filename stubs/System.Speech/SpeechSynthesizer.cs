// Stand-in for System.Speech.Synthesis, which Mono lacks: the members TAWS calls. Each prompt is
// written as a line to standard output and handed to Debian's espeak-ng in a male or female
// voice, one at a time in the order queued, on a thread of its own so the caller never waits.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace System.Speech.Synthesis
{
	public enum VoiceGender { NotSet, Male, Female, Neutral }

	public enum VoiceAge { NotSet = 0, Child = 10, Teen = 15, Adult = 30, Senior = 65 }

	public class PromptBuilder
	{
		internal VoiceGender Gender;
		internal StringBuilder Text = new StringBuilder();

		public void StartVoice(VoiceGender gender, VoiceAge age)
		{
			Gender = gender;
		}

		public void AppendText(string textToSpeak)
		{
			Text.Append(textToSpeak);
		}

		public void EndVoice()
		{
		}
	}

	public class SpeechSynthesizer
	{
		readonly BlockingCollection<PromptBuilder> prompts = new BlockingCollection<PromptBuilder>();

		public SpeechSynthesizer()
		{
			new Thread(Speak) { IsBackground = true, Name = "espeak-ng" }.Start();
		}

		public void SpeakAsync(PromptBuilder promptBuilder)
		{
			prompts.Add(promptBuilder);
		}

		void Speak()
		{
			foreach (PromptBuilder pb in prompts.GetConsumingEnumerable())
			{
				bool female = pb.Gender == VoiceGender.Female;
				Console.WriteLine("SPEAK " + (female ? "female" : "male") + ": " + pb.Text);
				ProcessStartInfo psi = new ProcessStartInfo("espeak-ng")
				{
					Arguments = (female ? "-v en+f3" : "-v en+m3") + " \"" + pb.Text.Replace("\"", "") + "\"",
					UseShellExecute = false,
					RedirectStandardError = true
				};
				try
				{
					using (Process p = Process.Start(psi)) p.WaitForExit();
				}
				catch (Win32Exception e)
				{
					Console.WriteLine("espeak-ng: " + e.Message);
				}
			}
		}
	}
}
