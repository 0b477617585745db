// Stand-in for the LED driver service. The real service commands LED controller cards over the
// network; this one only keeps in memory what it is sent, answers from that, and prints one line
// a call. It never contacts an LED card.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using SELLELIO.SvcClient;

namespace LEDSVCWIN
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class LedService : ILEDSVCWIN
    {
        class Led
        {
            public string Number = "";
            public string Ip = "";
            public string Power = "";
            public string Bright = "";
            public List<string> Blocks = new List<string>();
        }

        readonly Dictionary<string, Led> leds = new Dictionary<string, Led>();
        readonly Dictionary<string, byte[]> pictures = new Dictionary<string, byte[]>();

        Led GetLed(string id)
        {
            Led led;
            if (!leds.TryGetValue(id, out led))
            {
                led = new Led();
                leds[id] = led;
            }
            return led;
        }

        public string GetInfo(string para)
        {
            var fields = XDocument.Parse(para).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            Func<string, string> f = name => fields.ContainsKey(name) ? fields[name] : "";
            string command = f("COMMAND");
            Console.WriteLine(string.Join(" ", fields.Select(p => p.Key == "PVALUE"
                ? "PVALUE=" + Convert.FromBase64String(p.Value).Length + " bytes"
                : p.Key == "COMMAND" ? p.Value : p.Key + "=" + p.Value)));
            Led led = GetLed(f("LEDID"));
            switch (command)
            {
                case "LED_RegLED":
                    led.Number = f("LLLEDNUMBER");
                    led.Ip = f("IPADDRESS");
                    return "OK";
                case "LED_GetLEDList":
                    return "<SELLELIOData>" + string.Concat(leds.Where(p => p.Value.Number != "").Select(p =>
                        "<LED><LEDID>" + p.Key + "</LEDID><LLLEDNUMBER>" + p.Value.Number + "</LLLEDNUMBER><IPADDRESS>" + p.Value.Ip + "</IPADDRESS></LED>")) + "</SELLELIOData>";
                case "LED_SwitchPower":
                    led.Power = f("POWER");
                    return f("OUTPUTIP") == "1" ? led.Ip : "OK";
                case "LED_SetBright":
                    led.Bright = f("BRIGHT");
                    return "OK";
                case "LED_GetBright":
                    return led.Bright;
                case "LED_SavePicture":
                    pictures[f("PICTURENAME")] = Convert.FromBase64String(f("PVALUE"));
                    return "OK";
                case "LED_LEDScreenInit":
                    led.Blocks = new List<string> { "screen " + f("WIDTH") + "x" + f("HEIGHT") };
                    return "OK";
                case "LED_AddTextBlock":
                    led.Blocks.Add("text \"" + f("TEXT") + "\" effect " + f("EFFECTTYPE"));
                    return "OK";
                case "LED_AddBmpBlock":
                    if (!pictures.ContainsKey(f("PICTURE")))
                    {
                        return "ERROR: picture " + f("PICTURE") + " was never saved";
                    }
                    led.Blocks.Add("picture " + f("PICTURE") + " effect " + f("EFFECTTYPE"));
                    return "OK";
                case "LED_AddClockBlock":
                    led.Blocks.Add("clock");
                    return "OK";
                case "LED_SendToScreen":
                    Console.WriteLine("LED " + f("LEDID") + " shows: " + string.Join("; ", led.Blocks));
                    return "OK";
                case "NorralinLEDDriver_Init":
                case "LED_BeginProgram":
                case "LED_EndProgram":
                case "LED_FastenProgram":
                case "LED_CopyScreen":
                case "LED_AdjustCurrentTime":
                    return "OK";
                default:
                    return "ERROR: unknown command " + command;
            }
        }

        static void Main()
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 64 * 1024 * 1024 };
            binding.ReaderQuotas.MaxStringContentLength = 64 * 1024 * 1024;
            string address = "http://localhost:8731/LEDSVCWIN";
            var host = new ServiceHost(new LedService());
            host.AddServiceEndpoint(typeof(ILEDSVCWIN), binding, address);
            host.Open();
            Console.WriteLine("LED driver stand-in listening at " + address);
            // Runs until it is stopped; standard input is not read.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
