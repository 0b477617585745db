/*
 * Tests the console menu of Listener against RecordingService, which is hosted in this process at
 * port 8732, and check which messages reach it and in what order. Start clears what the service
 * has recorded, points the process-wide console at a scripted input and a fresh writer, and runs
 * listener.Start on a background thread. WaitForPassEnd then polls until LED_CopyScreen arrives
 * and hands back everything recorded. Each test checks the commands and fields of those messages,
 * and sometimes the console text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using SELLELIO.SvcClient;
using Xunit;

namespace ElteFen.Tests
{
    /// <summary>
    /// Keeps every message it gets, in place of the LED driver service, and answers "re:" with the
    /// command and its OUTPUTIP; when a test sets Fault, the next call faults instead, with its text.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class RecordingService : ILEDSVCWIN
    {
        /// <summary>
        /// WCF calls add to this list on their own threads, so every read or clear takes a lock on
        /// the list itself, as Sent and Start do.
        /// </summary>
        public readonly List<XElement> Received = new List<XElement>();
        /// <summary>
        /// Faults one call only, because GetInfo resets it before throwing.
        /// </summary>
        public bool Fault;

        public string GetInfo(string para)
        {
            // XElement.Parse throws on text that is not XML, and then nothing is recorded.
            var message = XElement.Parse(para);
            lock (Received)
            {
                // A call is recorded before the fault check, so the call that faults still appears
                // in Received.
                Received.Add(message);
            }
            if (Fault)
            {
                Fault = false;
                throw new FaultException("driver {down}");
            }
            // A missing element casts to a null string, which concatenates as empty.
            // LED_SwitchPower with OUTPUTIP 1 gives "re:LED_SwitchPower1", and LED_GetBright with
            // no OUTPUTIP gives "re:LED_GetBright".
            return "re:" + (string)message.Element("COMMAND") + (string)message.Element("OUTPUTIP");
        }
    }

    /// <summary>
    /// Runs the menu as the program does: Listener.Start on its own thread, the console as input
    /// and output. The tests share the console and the service, so they stay in this one class.
    /// </summary>
    public class ListenerTests
    {
        /// <summary>
        /// Static, so one service and one open host are shared by every test in the class.
        /// </summary>
        static readonly RecordingService Service = new RecordingService();
        static readonly ServiceHost Host = new ServiceHost(Service);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test reads only its own console
        /// output.
        /// </summary>
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Kept so the fault test can check that the listener thread is still alive.
        /// </summary>
        Thread thread;

        static ListenerTests()
        {
            Host.AddServiceEndpoint(typeof(ILEDSVCWIN), new BasicHttpBinding(), "http://localhost:8732/LEDSVCWIN");
            Host.Open();
        }

        static string Field(XElement message, string name) => (string)message.Element(name);

        static string Command(XElement message) => Field(message, "COMMAND");

        static List<XElement> Sent()
        {
            lock (Service.Received)
            {
                return Service.Received.ToList();
            }
        }

        /// <summary>
        /// Polls every 20 ms and returns quietly after 30 seconds, so a timeout shows up as a
        /// failed assertion after it rather than as an exception here.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < deadline)
            {
                Thread.Sleep(20);
            }
        }

        void Start(string input, Listener listener)
        {
            // Cleared first so that Sent holds only this run's messages.
            lock (Service.Received)
            {
                Service.Received.Clear();
            }
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            // Background, so a listener that never returns does not keep the test process alive.
            thread = new Thread(listener.Start) { IsBackground = true };
            thread.Start();
        }

        // Waits for the LED_CopyScreen that ends a pass of the listener.
        List<XElement> WaitForPassEnd()
        {
            WaitFor(() => Sent().Any(m => Command(m) == "LED_CopyScreen"));
            var sent = Sent();
            // The wait only needs some LED_CopyScreen, so this fails if anything was recorded
            // after it.
            Assert.Equal("LED_CopyScreen", Command(sent.Last()));
            return sent;
        }

        List<XElement> Run(string input)
        {
            // Every test but the fault test uses Timeout.Infinite.
            Start(input, new Listener(Timeout.Infinite));
            return WaitForPassEnd();
        }

        [Fact]
        public void ExitInitialisesTheDriverSaysGoodbyeAndCopiesTheScreen()
        {
            var sent = Run("0\n");
            Assert.Equal(new[] { "NorralinLEDDriver_Init", "LED_CopyScreen" }, sent.Select(Command));
            // sent[1] is the LED_CopyScreen, which is expected to go to LEDID 1.
            Assert.Equal("1", Field(sent[1], "LEDID"));
            Assert.Contains("Goodbye!", output.ToString());
        }

        [Fact]
        public void RegPictureSavesEachPictureUnderItsOwnName()
        {
            var sizes = new[] { new Size(40, 20), new Size(30, 10), new Size(20, 30) };
            // The listener is expected to read the pictures from this fixed folder. The three
            // sizes differ, so each picture sent can be matched to its file.
            Directory.CreateDirectory("D:/SELLELIOFile/Temp");
            for (int i = 0; i < sizes.Length; i++)
            {
                using (var bitmap = new Bitmap(sizes[i].Width, sizes[i].Height))
                {
                    bitmap.Save("D:/SELLELIOFile/Temp/A" + (i + 1) + ".jpg", ImageFormat.Jpeg);
                }
            }
            // After the choice 1, three empty lines come before 0 exits.
            var saved = Run("1\n\n\n\n0\n").Where(m => Command(m) == "LED_SavePicture").ToList();
            Assert.Equal(new[] { "A1.jpg", "A2.jpg", "A3.jpg" }, saved.Select(m => Field(m, "PICTURENAME")));
            Assert.Equal(sizes, saved.Select(m =>
            {
                // Decodes the base64 PVALUE back to an image. Matching sizes show that each name
                // was sent with its own file's content.
                using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(Field(m, "PVALUE")))))
                {
                    return image.Size;
                }
            }));
        }

        [Fact]
        public void RegLedRegistersLed01AndLed02()
        {
            var registered = Run("2\n\n\n0\n").Where(m => Command(m) == "LED_RegLED");
            // LED01 is expected under LEDID 3 and LED02 under LEDID 4.
            Assert.Equal(new[] { "3:LED01", "4:LED02" }, registered.Select(m => Field(m, "LEDID") + ":" + Field(m, "LLLEDNUMBER")));
        }

        [Fact]
        public void PowerOnOffShowsTheIdAndSwitchesTheListedLeds()
        {
            var sent = Run("3\n" + new string('\n', 7) + "0\n");
            // The text is expected to be "Id:1" followed by the service's reply to a
            // LED_SwitchPower with OUTPUTIP 1, so the reply is shown on the screen.
            Assert.Equal("Id:1re:LED_SwitchPower1", Field(sent.Single(m => Command(m) == "LED_AddTextBlock"), "TEXT"));
            // Keeps the messages from LED_GetLEDList onward. NotEmpty fails if the list was never
            // asked for.
            var afterList = sent.SkipWhile(m => Command(m) != "LED_GetLEDList").ToList();
            Assert.NotEmpty(afterList);
            // Both listed LEDs are expected to be switched off, then both switched on.
            Assert.Equal(new[] { "1:0", "2:0", "1:1", "2:1" }, afterList.Where(m => Command(m) == "LED_SwitchPower").Select(m => Field(m, "LEDID") + ":" + Field(m, "POWER")));
            // The closing LED_CopyScreen goes to LEDID 2 here, not 1.
            Assert.Equal("2", Field(sent.Last(), "LEDID"));
        }

        [Fact]
        public void BrightSetsTwoAndShowsWhatTheServiceReads()
        {
            var sent = Run("4\n\n\n0\n");
            // Skip(1) passes over NorralinLEDDriver_Init.
            Assert.Equal(new[] { "LED_SetBright", "LED_GetBright" }, sent.Skip(1).Take(2).Select(Command));
            Assert.Equal("2", Field(sent[1], "BRIGHT"));
            // GetBright carries no OUTPUTIP, so the shown value is the bare reply.
            Assert.Contains("Bright=re:LED_GetBright", output.ToString());
        }

        [Fact]
        public void Test1BuildsSendsAndFastensTheDemoProgram()
        {
            var sent = Run("5\n0\n");
            // sent[1] is the message right after initialisation.
            Assert.Equal(new[] { "LED_LEDScreenInit", "128", "32" }, new[] { Command(sent[1]), Field(sent[1], "WIDTH"), Field(sent[1], "HEIGHT") });
            var texts = sent.Where(m => Command(m) == "LED_AddTextBlock").ToList();
            Assert.Equal(new[] { "0", "1", "2", "3", "4" }, texts.Select(m => Field(m, "EFFECTTYPE")));
            Assert.Equal("上滚文字,x=10,y=2,宽=128,高=32,速度=1", Field(texts[3], "TEXT"));
            Assert.Equal(5, sent.Count(m => Command(m) == "LED_AddBmpBlock"));
            int clock = sent.FindIndex(m => Command(m) == "LED_AddClockBlock");
            // The message just before the clock block must be LED_BeginProgram with LEAFTIME 5000.
            Assert.Equal(new[] { "LED_BeginProgram", "5000" }, new[] { Command(sent[clock - 1]), Field(sent[clock - 1], "LEAFTIME") });
            // After the clock block, exactly these four commands must follow, in this order.
            Assert.Equal(new[] { "LED_EndProgram", "LED_SendToScreen", "LED_FastenProgram", "LED_CopyScreen" }, sent.Skip(clock + 1).Select(Command));
        }

        [Fact]
        public void UrgentShowsTheTypedText()
        {
            var sent = Run("6\nFire drill at ten\n0\n");
            Assert.Equal(new[] { "NorralinLEDDriver_Init", "LED_LEDScreenInit", "LED_BeginProgram", "LED_AddTextBlock", "LED_EndProgram", "LED_SendToScreen", "LED_CopyScreen" }, sent.Select(Command));
            Assert.Equal("Fire drill at ten", Field(sent[3], "TEXT"));
        }

        [Fact]
        public void WrongInputIsAnsweredAndSendsNothing()
        {
            // "abc" is not a number and 9 is not a menu choice. Both are answered on the console
            // without sending anything.
            var sent = Run("abc\n9\n0\n");
            Assert.Equal(new[] { "NorralinLEDDriver_Init", "LED_CopyScreen" }, sent.Select(Command));
            Assert.Contains("What?", output.ToString());
            Assert.Contains("You selected an invalid number: 9", output.ToString());
        }

        [Fact]
        public void AFaultIsLoggedAndTheNextPassRuns()
        {
            string log = AppDomain.CurrentDomain.BaseDirectory + "log.txt";
            // The length of the log before the run, so newLog returns only the text this test
            // appends.
            int logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            Func<string> newLog = () => File.Exists(log) ? File.ReadAllText(log).Substring(logged) : "";
            // Set before Start, so the first call, NorralinLEDDriver_Init, faults.
            Service.Fault = true;
            var listener = new Listener(2000);
            Start("0\n", listener);
            WaitFor(() => newLog().Contains("FaultException"));
            Assert.Contains("System.ServiceModel.FaultException", newLog());
            Assert.Contains("driver {down}", newLog());
            // The run starts with 2000 and moves to Timeout.Infinite only once the fault is
            // logged. The expected messages then hold two initialisations: the one that faulted
            // and the one that opens the next pass.
            listener.Timeout = Timeout.Infinite;
            var sent = WaitForPassEnd();
            Assert.Equal(new[] { "NorralinLEDDriver_Init", "NorralinLEDDriver_Init", "LED_CopyScreen" }, sent.Select(Command));
            // The fault must not have ended the listener thread.
            Assert.True(thread.IsAlive);
        }
    }
}
