/*
 * Runs the transformer classes on the application thread through UIHost.Run and compares each
 * result with a fixed expected value. The values cover case changes, labels, translations, elapsed
 * times, substrings, colour masks, conditional application and chained sequences. Because
 * Transform goes through UIHost, the first call also brings up the shared in-process experience.
 */
using System;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace Dalrania.Tests
{
    [Collection("Experience")]
    public class TransformerTests
    {
        /// <summary>
        /// Every transform is marshalled to the application thread, and its result is returned to
        /// the test thread for the assertion.
        /// </summary>
        private static object Transform(ITransformer transformer, object value)
        {
            return UIHost.Run(() => transformer.Transform(value));
        }

        /// <summary>
        /// This is the smallest possible ILabelled, so LabelTransformer can be checked on a plain
        /// label separately from ModelItem.
        /// </summary>
        private class Labelled : ILabelled
        {
            public string Label { get { return "the label"; } }
        }

        [Fact]
        public void TextTransformersChangeCaseAndLabel()
        {
            Assert.Equal("HELLO WORLD", Transform(new TextTransformerBase { ToUpper = true }, "hello World"));
            Assert.Equal("hello world", Transform(new TextTransformerBase { ToLower = true }, "Hello World"));
            Assert.Equal("Hello World", Transform(new TextTransformerBase { ToTitle = true }, "hello world"));
            Assert.Equal("Hello world", Transform(new TextTransformerBase { ToFirstCapital = true }, "hello world"));
            // With Enabled false the input comes back unchanged, even though ToUpper is set.
            Assert.Equal("hello World", Transform(new TextTransformerBase { ToUpper = true, Enabled = false }, "hello World"));
            // A null input is expected to give an empty string, not null.
            Assert.Equal("", Transform(new TextTransformerBase(), null));
            Assert.Equal("THE LABEL", Transform(new LabelTransformer { ToUpper = true }, new Labelled()));
            Assert.Equal("a description", Transform(new LabelTransformer(), new ModelItem(null, "a description")));
            // A value that has no label is expected to fall back to its string form.
            Assert.Equal("42", Transform(new LabelTransformer(), 42));
        }

        [Fact]
        public void TranslationsFollowTheirTextAndTheLanguage()
        {
            // The Translation is built and changed on the application thread, but Translated is
            // read directly from the test thread. Each change of Text is expected to be reflected
            // on the next read.
            Translation translation = UIHost.Run(() => new Translation { Text = "#StartMenu_Caption", ToUpper = true });
            Assert.Equal("MACROTUBE", translation.Translated);
            UIHost.Run(() => translation.Text = "#General_No");
            Assert.Equal("NO", translation.Translated);
            UIHost.Run(() => translation.Enabled = false);
            // Once disabled, Translated is the raw key text, neither looked up nor uppercased.
            Assert.Equal("#General_No", translation.Translated);
        }

        [Fact]
        public void ElapsedTimeSubstringColorConditionalAndSequence()
        {
            // 3.5 days gives "3 days", so only whole units are counted and the fraction is dropped
            // before formatting into "{0} ago".
            Assert.Equal("3 days ago", Transform(new ElapsedTimeTransformer { Format = "{0} ago" }, TimeSpan.FromDays(3.5)));
            Assert.Equal("Less than a minute", Transform(new ElapsedTimeTransformer(), TimeSpan.FromSeconds(30)));
            // IncludeSeconds turns the below-a-minute case into a count: 30.5 seconds becomes "30
            // seconds".
            Assert.Equal("30 seconds", Transform(new ElapsedTimeTransformer { IncludeSeconds = true }, TimeSpan.FromSeconds(30.5)));
            // A DateTime is measured back from now: 5.2 hours earlier gives "5 hours".
            Assert.Equal("5 hours", Transform(new ElapsedTimeTransformer(), DateTime.Now.AddHours(-5.2)));
            Assert.Equal("", Transform(new ElapsedTimeTransformer(), "not a time"));

            Assert.Equal("ell", Transform(new SubstringTransformer { Offset = 1, Length = 3 }, "hello"));
            // With Origin End the offset counts from the end of the text. For "hello" (length 5),
            // offset -2 starts at index 3, and length 2 gives "lo".
            Assert.Equal("lo", Transform(new SubstringTransformer { Offset = -2, Length = 2, Origin = System.IO.SeekOrigin.End }, "hello"));
            // The default settings take nothing, so the result is empty.
            Assert.Equal("", Transform(new SubstringTransformer(), "hello"));

            // Each channel is scaled by mask/255 rather than ANDed. R is 200*128/255, about 100,
            // where 200 & 128 would give 128. A is 200*255/255 = 200 and B is 50*0 = 0.
            Color masked = (Color)Transform(new ColorTransformer { Mask = new Color(255, 128, 255, 0) }, new Color(200, 200, 100, 50));
            Assert.Equal(new byte[] { 200, 100, 100, 0 }, new[] { masked.A, masked.R, masked.G, masked.B });
            Assert.Equal("text", Transform(new ColorTransformer(), "text"));

            ITransformer upper = new TextTransformerBase { ToUpper = true };
            // The inner transformer is applied only when Source equals Value. Otherwise the input
            // passes through.
            Assert.Equal("ON", Transform(new ConditionalTransformer { Source = 1, Value = 1, Transformer = upper }, "on"));
            Assert.Equal("on", Transform(new ConditionalTransformer { Source = 1, Value = 2, Transformer = upper }, "on"));

            // The sequence first cuts "1234" to "12", then converts to Int32, so the expected
            // result is the integer 12, not the string.
            TransformerSequence sequence = new TransformerSequence { Type = TypeCode.Int32 };
            sequence.Transformers.Add(new SubstringTransformer { Offset = 0, Length = 2 });
            Assert.Equal(12, Transform(sequence, "1234"));
        }
    }
}
