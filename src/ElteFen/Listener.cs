/*
 * Drives LED screens through one service client: each operation builds an XML command string,
 * sends it with proxy.GetInfo, and keeps the request and reply in the shared command, rawMessage
 * and result fields. Start loops forever, running the driver init, then the console menu until 0
 * is entered, then a copy-screen command for nLEDID, then a Timeout sleep. An exception ends the
 * pass and replaces the client. Content is built as ScreenInit, then blocks that each open a
 * program with BeginProg, then EndProg and Send2LED. Several operations wait on Console.ReadLine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using ElteFen.Helpers;
using SELLELIO.SvcClient;
using System.Drawing;
using System.Drawing.Imaging;
namespace ElteFen
{
    public class Listener
    {
        /// <summary>
        /// Milliseconds that Start sleeps after each pass of its loop, whether the pass succeeded
        /// or failed.
        /// </summary>
        private int _timeout;

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        /// <summary>
        /// Defaults to 60000, so Start waits 60000 ms between passes.
        /// </summary>
        public Listener()
            : this(60000)
        {

        }

        #region   参数初始化
        /// <summary>
        /// Shared by all send methods: each overwrites command and rawMessage, then stores the
        /// reply in result, so these fields hold only the latest exchange.
        /// </summary>
        string result = "";
        string rawMessage = "";
        string command = "";
        /// <summary>
        /// Screen id put in the LEDID element of most messages; Menu option 3 sets it to 1 and then
        /// 2, and it stays 2 for every later command, including LED_CopyScreen in Start.
        /// </summary>
        private int nLEDID = 1;
        private int nScreenType = 1;
        /// <summary>
        /// AddText, AddPicture and AddClock assign nWidth and nHeight before building their
        /// messages, so these fields hold the size of the last block sent.
        /// </summary>
        private int nWidth = 238;//宽
        private int nHeight = 32;//高
        private Int64 leafTime = 500;
        /// <summary>
        /// Set by RegPicture; img is disposed there once its bytes are taken.
        /// </summary>
        private string szBmpName = "A1.jpg";
        private string bmp = "";
        byte[] imgbyte;
        Image img;
        #endregion

        /// <summary>
        /// Initialize a new instance of the Listener
        /// </summary>
        public Listener(int timeoutInterval)
        {
            Timeout = timeoutInterval;
        }

        /// <summary> 
        /// 将Image转换为Byte[] 
        /// </summary> 
        /// <param name="image">Image对象</param> 
        /// <returns>Byte[]</returns> 
        public static byte[] GetBytesByImage(Image image)
        {
            // Copies the image into a new Bitmap, saves it as JPEG into memory, then reads the
            // whole stream back into an array of exactly its length.
            byte[] bytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                //用新的image实例化另外一个image，可以避免"GDI+ 中发生一般性错误。"的错误 
                Bitmap bitmap = new Bitmap(image);
                bitmap.Save(ms, ImageFormat.Jpeg);
                bytes = new byte[ms.Length];
                // Save leaves the position at the end of the stream; without rewinding, Read would
                // copy nothing and the array would stay all zeros.
                ms.Position = 0;
                ms.Read(bytes, 0, Convert.ToInt32(ms.Length));
                bitmap.Dispose();
            }
            return bytes;
        }

        /// <summary>
        /// Packs a bitmap as width and height, each four bytes with the most significant first,
        /// followed by four ARGB bytes per pixel; the array holds (Height*Width+2)*4 bytes, so a
        /// 2x1 bitmap gives 16 bytes: 00 00 00 02, 00 00 00 01, then two pixels.
        /// </summary>
        private byte[] ByteArrayFromBitmap(ref Bitmap bitmap)
        {
            int offset = 0;
            byte[] sysbyte = new byte[(bitmap.Height * bitmap.Width + 2) * 4];
            uint tempval = (uint)bitmap.Width;
            // Dividing by 256^3 takes the top byte and the modulo keeps the other three; the next
            // steps repeat with 256^2 and 256, so 300 splits into 00 00 01 2C.
            sysbyte[offset] = (byte)(tempval / (256 * 256 * 256));//width
            tempval %= (256 * 256 * 256);
            offset++;
            sysbyte[offset] = (byte)(tempval / (256 * 256));
            tempval %= (256 * 256);
            offset++;
            sysbyte[offset] = (byte)(tempval / (256));
            tempval %= (256);
            offset++;
            sysbyte[offset] = (byte)(tempval);
            offset++;
            tempval = (uint)bitmap.Height;
            sysbyte[offset] = (byte)(tempval / (256 * 256 * 256));
            tempval %= (256 * 256 * 256);
            offset++;
            sysbyte[offset] = (byte)(tempval / (256 * 256));
            tempval %= (256 * 256);
            offset++;
            sysbyte[offset] = (byte)(tempval / (256));
            tempval %= (256);
            offset++;
            sysbyte[offset] = (byte)(tempval);
            offset++;

            // Outer loop over rows (y), inner loop over columns (x), so pixels are laid out row by
            // row from the top-left.
            for (int j = 0; j < bitmap.Height; j++)
            {
                for (int k = 0; k < bitmap.Width; k++)
                {
                    // ToArgb returns a signed int; the cast to uint keeps its bits, so opaque red,
                    // -65536, becomes 0xFFFF0000 and splits into FF FF 00 00.
                    tempval = (uint)bitmap.GetPixel(k, j).ToArgb();

                    sysbyte[offset] = (byte)(tempval / (256 * 256 * 256));
                    tempval %= (256 * 256 * 256);
                    offset++;
                    sysbyte[offset] = (byte)(tempval / (256 * 256));
                    tempval %= (256 * 256);
                    offset++;
                    sysbyte[offset] = (byte)(tempval / (256));
                    tempval %= (256);
                    offset++;
                    sysbyte[offset] = (byte)(tempval);
                    offset++;
                }
            }
            return sysbyte;
        }



        /// <summary>
        /// Sends the width and height given as arguments, not the nWidth and nHeight fields;
        /// StartUpAndShowIP, Test1 and Menu option 6 each call it before adding blocks.
        /// </summary>
        private void ScreenInit(int width, int height)
        {
            command = "LED_LEDScreenInit";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID><SCREENTYP>" + nScreenType + "</SCREENTYP><WIDTH>" + width + "</WIDTH><HEIGHT>" + height + "</HEIGHT></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
        }
        /// <summary>
        /// StartUpAndShowIP, Test1 and Menu option 6 call EndProg and then Send2LED, in that order,
        /// after their last block.
        /// </summary>
        private void EndProg()
        {
            command = "LED_EndProgram";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
        }
        //开始发送给LED列表中LED显示 card=0 all
        private void Send2LED()
        {
            command = "LED_SendToScreen";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
        }
        //程序启动
        private void StartUpAndShowIP()
        {
            // Sends POWER 1 with OUTPUTIP 1; the reply text is appended directly to the displayed
            // string, so id 1 with reply R shows "Id:1R".
            String szResult = SwitchPower(1, 1);

            ScreenInit(128, 32);
            // Size 12 with effect 0 and speed 1; AddText opens the program itself with BeginProg.
            AddText("Id:" + nLEDID + szResult, "宋体", 12, 0, 1);
            EndProg();
            Send2LED();
        }

        //开始动态显示
        private void BeginProg(int time = 1000)
        {
            // The shared command field is overwritten here, so a caller that builds its own
            // message afterwards must set command again after calling BeginProg.
            command = "LED_BeginProgram";
            // Default 1000 for text and picture blocks; AddClock passes 5000.
            leafTime = time;
            string szBakPicName = "";
            // An empty background name is sent on every call; leafTime keeps the last value given.
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID><LEAFTIME>" + leafTime + "</LEAFTIME><BACKGROUDBMP>" + szBakPicName + "</BACKGROUDBMP></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
        }

        //添加压缩文字块
        /// <param name="effect 0=不特效,1=左滚，2=右滚，3=上滚，4=下滚.></param>
        /// <param name="Speed 1-5></param>
        private void AddText(string text, String fontname = "宋体", int fontsize = 16, int effect = 0, int speed = 1)
        {//开始定义动态
            // Each text block therefore goes out as two requests: LED_BeginProgram, then
            // LED_AddTextBlock.
            BeginProg();

            //参数定义(文字所需参数)
            String szText = text;

            // Assigned after BeginProg returns, because BeginProg leaves its own command name in
            // this shared field.
            command = "LED_AddTextBlock";
            string szFontName = fontname;
            int nFontSize = fontsize;
            // Colour, bold, underline, strike and transparent values are fixed; only the text,
            // font name, size, effect and speed come from the caller.
            int nFontColor = 234;
            int nFontBold = 1;
            int nFontUnderLine = 1;
            int nFontStrick = 1;
            int nEffect = effect;
            int nSpeed = speed;
            int nTransparent = 1;
            //文字位置
            int nStartX = 10;
            int nStartY = 2;
            // Size is fixed at 128x32 here, so any values a caller stored in nWidth and nHeight
            // beforehand, as Test1 does, are replaced.
            nWidth = 128;
            nHeight = 32;
            // Text and font name are inserted without XML escaping, so they must not contain
            // characters such as < or &; this includes the urgent text typed in Menu option 6.
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID><TEXT>" + szText + "</TEXT><STARTX>"
                + nStartX + "</STARTX><STARTY>" + nStartY + "</STARTY><WIDTH>" + nWidth + "</WIDTH><HEIGHT>"
                + nHeight + "</HEIGHT><FONTNAME>" + szFontName + "</FONTNAME><FONTSIZE>" + nFontSize + "</FONTSIZE><FONTCOLOR>"
                + nFontColor + "</FONTCOLOR><FONTBOLD>" + nFontBold + "</FONTBOLD><FONTUNDERLINE>" + nFontUnderLine
                + "</FONTUNDERLINE><FONTSTRICK>" + nFontStrick + "</FONTSTRICK><EFFECTTYPE>" + nEffect
                + "</EFFECTTYPE><SPEED>" + nSpeed + "</SPEED><TRANSPARENT>" + nTransparent + "</TRANSPARENT></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
        }
        //添加压缩图片块
        //参数：图片名、位置、大小、特效0=不做特效,1=左滚，2=右滚，3=上滚，4=下滚、速度1-5
        private void AddPicture(string picname, int startx, int starty, int width, int height, int effect = 0, int speed = 1)
        {
            BeginProg();
            //参数定义(图片所需参数) 图片已存于LED卡（1G）内
            string szPicName = picname;//图片名必须已存在于卡内
            command = "LED_AddBmpBlock";
            int nEffect = effect;
            int nSpeed = 1;
            int nTransparent = 1;
            //位置
            int nStartX = startx;
            int nStartY = starty;
            nWidth = width;
            nHeight = height;
            // Test1 uses the names A1.jpg to A3.jpg, the same names that Menu option 1 sends with
            // RegPicture.
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID><PICTURE>" + szPicName + "</PICTURE><STARTX>" + nStartX + "</STARTX><STARTY>" + nStartY + "</STARTY><WIDTH>" + nWidth + "</WIDTH><HEIGHT>" + nHeight + "</HEIGHT><EFFECTTYPE>" + nEffect + "</EFFECTTYPE><SPEED>" + nSpeed + "</SPEED><TRANSPARENT>" + nTransparent + "</TRANSPARENT></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
        }
        //注册图片
        private void RegPicture(string szBMP)
        {
            //文件格式为jpg, 缩放到和LED一样大小比较好
            command = "LED_SavePicture";
            //获取图片数据
            img = Image.FromFile("D:/SELLELIOFile/Temp/" + szBMP); //缩略图容器
            // If the file is missing, Image.FromFile above throws; the exception leaves Menu and
            // reaches the catch in Start, which logs it and replaces the client.
            szBmpName = szBMP;
            imgbyte = GetBytesByImage(img);
            // Disposed as soon as the bytes are copied, which releases the lock that
            // Image.FromFile holds on the file.
            img.Dispose();
            // Base64 keeps the JPEG bytes inside an XML element; its alphabet has no < or &, so
            // the text needs no escaping.
            bmp = Convert.ToBase64String(imgbyte);
            //按LED驱动文档, 需把图片以数组形式发送
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><PICTURENAME>" + szBmpName + "</PICTURENAME><PVALUE>" + bmp + "</PVALUE></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
            Console.Write(rawMessage);
            Console.WriteLine("Press anyKey to continue....");
            // Blocks until Enter is pressed, so this method cannot run unattended.
            Console.ReadLine();
        }
        //调整时间为当前系统时间
        private void AdjustCurrentTime()
        {
            command = "LED_AdjustCurrentTime";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
        }
        //添加时钟块
        private void AddClock()
        {
            // Opens the clock's program with leaf time 5000 instead of the default 1000.
            BeginProg(5000);
            command = "LED_AddClockBlock";//年月日星期时分秒
            int nSpeed = 1;
            int nTransparent = 1;
            //位置
            int nStartX = 10;
            int nStartY = 2;
            nWidth = 128;
            nHeight = 32;
            string szFontName = "宋体";
            int nFontSize = 16;
            int nFontColor = 234;
            int nFontBold = 1;
            int nFontUnderLine = 1;
            int nFontStrick = 1;
            int nEffect = 0;
            // Same layout and font elements as AddText, but with no TEXT element; all values are
            // fixed.
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID><STARTX>" + nStartX + "</STARTX><STARTY>" + nStartY + "</STARTY><WIDTH>" + nWidth + "</WIDTH><HEIGHT>" + nHeight + "</HEIGHT><FONTNAME>" + szFontName + "</FONTNAME><FONTSIZE>" + nFontSize + "</FONTSIZE><FONTCOLOR>" + nFontColor + "</FONTCOLOR><FONTBOLD>" + nFontBold + "</FONTBOLD><FONTUNDERLINE>" + nFontUnderLine + "</FONTUNDERLINE><FONTSTRICK>" + nFontStrick + "</FONTSTRICK><EFFECTTYPE>" + nEffect + "</EFFECTTYPE><SPEED>" + nSpeed + "</SPEED><TRANSPARENT>" + nTransparent + "</TRANSPARENT></SELLELIOData>";

            result = proxy.GetInfo(rawMessage);
        }
        //获取亮度， 最闪亮为0，最不亮是256(16进制
        private string GetBright()
        {
            // Returns the service reply unparsed, after printing it and waiting for Enter.
            command = "LED_GetBright";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
            Console.Write(rawMessage);
            Console.WriteLine("Bright=" + result);
            Console.WriteLine("Press anyKey to continue....");
            Console.ReadLine();
            return result;
        }
        //设置亮度， 最闪亮为0，最不亮是256(16进制
        private string SetBright(int nBright)
        {
            command = "LED_SetBright";
            // nBright is written as a decimal number; Menu option 4 sends 2, then reads the value
            // back with GetBright.
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID><BRIGHT>" + nBright + "</BRIGHT></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
            Console.Write(rawMessage);
            Console.WriteLine("Press anyKey to continue....");
            Console.ReadLine();
            return result;
        }
        //注册LED
        private void RegLED()
        {
            // Registers two entries with fixed ids 3 and 4 that differ only in LLLEDNUMBER; nLEDID
            // is not used, and each request waits for Enter.
            command = "LED_RegLED";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>3</LEDID><LLLEDPRE>  </LLLEDPRE><LLLEDNUMBER>LED01</LLLEDNUMBER><IPADDRESS>192.168.0.101</IPADDRESS><DEVTYPE>DEVICE_TYPE_UDP</DEVTYPE><DSPEED>SBR_57600</DSPEED><LOCPORT>8888</LOCPORT><COMPORT>4</COMPORT><LLSCREENTYPE>SCREEN_COLOR</LLSCREENTYPE><REMOTPORT>6666</REMOTPORT><NEWDATE>20130527</NEWDATE><NEWUSER>USER01</NEWUSER><LASTDATE>20130527</LASTDATE><LASTUSER>USER01</LASTUSER></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
            Console.Write(rawMessage);
            Console.WriteLine("Press anyKey to continue....");
            Console.ReadLine();

            command = "LED_RegLED";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>4</LEDID><LLLEDPRE>  </LLLEDPRE><LLLEDNUMBER>LED02</LLLEDNUMBER><IPADDRESS>192.168.0.101</IPADDRESS><DEVTYPE>DEVICE_TYPE_UDP</DEVTYPE><DSPEED>SBR_57600</DSPEED><LOCPORT>8888</LOCPORT><COMPORT>4</COMPORT><LLSCREENTYPE>SCREEN_COLOR</LLSCREENTYPE><REMOTPORT>6666</REMOTPORT><NEWDATE>20130527</NEWDATE><NEWUSER>USER01</NEWUSER><LASTDATE>20130527</LASTDATE><LASTUSER>USER01</LASTUSER></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
            Console.Write(rawMessage);
            Console.WriteLine("Press anyKey to continue....");
            Console.ReadLine();
        }
        //获取LED列表
        private string GetLEDList()
        {
            command = "LED_GetLEDList";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
            return result;
        }
        //原本是装入UFLASH FLASH SRAM ,FE+ 置了FETCH READ  直接置Mode
        //但这个CMD在后面版本执行是把刷新速度调整为400，用于系统启动的程序
        private string FastenProgram()
        {

            command = "LED_FastenProgram";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND></SELLELIOData>";
            result = proxy.GetInfo(rawMessage);
            return result;
        }
        //开关控制
        private string SwitchPower(int nTurnOn, int nShowIP)
        {
            // Builds a message with POWER only, then replaces it with one that also has OUTPUTIP
            // when nShowIP is 1; any other nShowIP leaves it out, so SwitchPower(1, 0) sends POWER
            // 1 alone.
            command = "LED_SwitchPower";
            rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID><POWER>" + nTurnOn + "</POWER></SELLELIOData>";
            if (nShowIP == 1)
            {
                rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID><POWER>" + nTurnOn + "</POWER><OUTPUTIP>" + nShowIP + "</OUTPUTIP></SELLELIOData>";
            }
            result = proxy.GetInfo(rawMessage);
            // Prints the target id and waits for Enter on every call; Menu option 3 makes seven
            // such calls and so pauses seven times.
            Console.WriteLine("Power change LED=" + nLEDID);
            Console.WriteLine("Press anyKey to continue....");
            Console.ReadLine();
            return result;
        }
        /// <summary>
        /// Demo program: clear the screen, add text and picture blocks for effects 0 to 4, add a
        /// clock, then end, send and fasten.
        /// </summary>
        private void Test1()
        {
            //清屏
            ScreenInit(128, 32);
            //添加立即显示文本
            string szText = "立即显示文字,x=10,y=2,W=128,H=32,Speed=1";
            string szFontName = "楷书";
            int nFontSize = 16;
            //文字的位置
            nWidth = 128;
            nHeight = 32;
            int nEffect = 0;
            int nSpeed = 1;
            // Each AddText and AddPicture call opens its own program with BeginProg, so the layout
            // gets ten text and picture blocks for effects 0, 1, 2, 3 and 4, then a clock.
            AddText(szText, szFontName, nFontSize, nEffect, nSpeed);
            string szPicName = "A1.jpg";
            AddPicture(szPicName, 10, 2, 128, 32, 0, 1);
            //左边滚动显示文字
            szText = "左滚文字,x=10,y=2,宽=128,高=32,速度=1";
            nEffect = 1;
            AddText(szText, szFontName, nFontSize, nEffect, nSpeed);
            szPicName = "A2.jpg";
            AddPicture(szPicName, 10, 2, 128, 32, nEffect, 1);
            //右边滚动显示文字
            szText = "右滚文字,x=10,y=2,宽=128,高=32,速度=1";
            nEffect = 2;
            AddText(szText, szFontName, nFontSize, nEffect, nSpeed);
            szPicName = "A3.jpg";
            AddPicture(szPicName, 10, 2, 128, 32, nEffect, 1);
            //上边滚动显示文字
            szText = "上滚文字,x=10,y=2,宽=128,高=32,速度=1";
            nEffect = 3;
            AddText(szText, szFontName, nFontSize, nEffect, nSpeed);
            szPicName = "A1.jpg";
            AddPicture(szPicName, 10, 2, 128, 32, nEffect, 1);
            //下边滚动显示文字
            szText = "下滚文字,x=10,y=2,宽=128,高=32,速度=1";
            nEffect = 4;
            AddText(szText, szFontName, nFontSize, nEffect, nSpeed);
            szPicName = "A1.jpg";
            AddPicture(szPicName, 10, 2, 128, 32, nEffect, 1);
            //添加时钟显示
            AddClock();
            //结束编辑
            EndProg();
            Send2LED();
            FastenProgram();
        }
        //功能菜单
        private void Menu()
        {
            // Repeats until 0 is entered; each option runs a fixed sequence of commands against
            // the service.
            bool quit = false;
            do
            {
                Console.WriteLine("Select one of the following:");
                Console.WriteLine("\t1 -- RegPicture");
                Console.WriteLine("\t2 --RegLED");
                Console.WriteLine("\t3 -- PowerOnOff");
                Console.WriteLine("\t4 -- Set/Get bright=2");
                Console.WriteLine("\t5-- test1");
                Console.WriteLine("\t6-- Urgent");
                Console.Write("Enter Your selection (0 to exit): ");
                string s = Console.ReadLine();

                int selection;

                //转型成int
                try
                {
                    // Only FormatException is caught; a number beyond int range throws
                    // OverflowException, and end of input (null) throws ArgumentNullException, and
                    // both reach the catch in Start.
                    selection = int.Parse(s);
                }
                catch (FormatException)
                {
                    Console.WriteLine("\r\nWhat?\r\n");
                    // continue in a do-while jumps to the loop test, and quit is still false, so
                    // the menu prints again.
                    continue;
                }

                Console.WriteLine("You selected  " + selection);


                switch (selection)
                {
                    case 0:
                        quit = true;
                        break;


                    case 1:
                        RegPicture("A1.jpg"); RegPicture("A2.jpg"); RegPicture("A3.jpg");
                        break;
                    case 2:
                        RegLED();
                        break;
                    case 3:
                        // Powers the current nLEDID on and then off, before StartUpAndShowIP
                        // switches it on again with OUTPUTIP.
                        SwitchPower(1, 0); SwitchPower(0, 0);
                        StartUpAndShowIP();
                        result = GetLEDList();
                        Console.Write(result);
                        // Ids are fixed rather than read from the list reply; every screen in the
                        // list is switched off first, then every one is switched on.
                        List<int> ledIds = new List<int> { 1, 2 };
                        foreach (int i in ledIds)
                        {
                            //取第i个的子项Id
                            nLEDID = i;
                            SwitchPower(0, 0);
                        }
                        foreach (int i in ledIds)
                        {
                            //取第i个的子项Id
                            nLEDID = i;
                            SwitchPower(1, 0);
                        }
                        break;
                    case 4:
                        SetBright(2);
                        result = GetBright();
                        break;
                    case 5:
                        Test1();
                        break;
                    case 6:
                        Console.Write("Urgent text: ");
                        string szUrgent = Console.ReadLine();
                        ScreenInit(128, 32);
                        // Uses AddText's defaults (size 16 font, effect 0, speed 1) on a freshly
                        // initialised 128x32 screen.
                        AddText(szUrgent);
                        EndProg();
                        Send2LED();
                        break;

                    default:
                        Console.WriteLine("You selected an invalid number: {0}\r\n", selection);
                        // Skips the blank line below and goes straight to the loop test.
                        continue;

                }
                Console.WriteLine();
            } while (!quit);
            Console.WriteLine("\nGoodbye!");
        }

        /// <summary>
        /// Created in Start and replaced there after any exception in a pass; every send method
        /// uses it.
        /// </summary>
        SXDBLClient proxy;

        /// <summary>
        /// Core listener loop
        /// </summary>
        public void Start()
        {
            InfoCenter.Agent.Helpers.Logger.Debug("Start listener thread");


            // The client is created once and replaced after a failed pass.
            if (proxy == null)
            {

                proxy = new SXDBLClient();
            }
            // Never exits, so Start does not return and its thread runs until the process ends.
            while (true)
            {
                InfoCenter.Agent.Helpers.Logger.Debug("Call service..");
                command = "NorralinLEDDriver_Init";
                rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND></SELLELIOData>";
                try
                {

                    // If the init request throws, the menu is skipped for this pass and the catch
                    // runs.
                    result = proxy.GetInfo(rawMessage);
                    // Menu returns only when 0 is entered; the copy-screen command then goes to
                    // the current nLEDID, and after the sleep the init and the menu run again.
                    Menu();
                    command = "LED_CopyScreen";
                    rawMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SELLELIOData><COMMAND>" + command + "</COMMAND><LEDID>" + nLEDID + "</LEDID></SELLELIOData>";
                    result = proxy.GetInfo(rawMessage);
                }
                catch (Exception e)
                {
                    // Logs the full exception, then aborts the client before creating a new one,
                    // so the next pass does not reuse the failed client.
                    InfoCenter.Agent.Helpers.Logger.Fatal(e.ToString());
                    proxy.Abort();
                    proxy = new SXDBLClient();
                }
                // Outside the try, so failed passes wait the same Timeout as successful ones; with
                // the default that is 60000 ms.
                System.Threading.Thread.Sleep(this.Timeout);
            }
        }
    }
}
