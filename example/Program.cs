// A caller's part. Where the card reader component is installed, the ICardReader comes from COM, with
// the reader device behind it; here the stand-in in stubs/CardReader.cs takes its place.
namespace SolviNia.Example
{
    using System;
    using SolviNia.Stubs;

    internal class PrintingSink : ICardReaderEvents
    {
        public void OnClick() => Console.WriteLine("Event: OnClick");
        public void OnKeyPress(ref short Key) => Console.WriteLine($"Event: OnKeyPress {Key}");
        public void OnCIR() => Console.WriteLine("Event: OnCIR, a card is on the reader");
    }

    internal static class Program
    {
        private static void Main()
        {
            var standIn = new CardReader { Events = new PrintingSink() };
            ICardReader reader = standIn;
            reader.OpenDevice();
            standIn.PresentCard("1234567890", "04A1B2C3D4E5F6", "Stand-in card");
            Console.WriteLine($"Device: {reader.GetDeviceName()}");
            Console.WriteLine($"Card: {reader.GetCardNumber()}, type {reader.GetCardType()}");
            reader.WriteCash((int)SegmentID.Cash2, 1250);
            reader.ReadCash((int)SegmentID.Cash2, out int cash);
            Console.WriteLine($"Cash2: {cash}");
            int status = reader.ReadSegement(4, out _);
            Console.WriteLine($"Segment 4: {reader.GetStatusText(status)}");
            reader.Beep(100);
            reader.CloseDevice();
        }
    }
}
