/*
 * Pins the COM contract of ICardReader, its events and SegmentID by reflection, so that any
 * reordering, renumbering or attribute change fails a test. Each sequence test reads methods
 * through InDeclarationOrder and compares them position by position with a fixed list.
 */
namespace SolviNia.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Xunit;

    /// <summary>
    /// The declared contract that every call through the component rests on: the vtable order and
    /// DispIds of ICardReader, the event DispIds and PreserveSig, and the SegID numbers.
    /// </summary>
    public class ContractTests
    {
        /// <summary>
        /// Sorts by metadata token because GetMethods gives no guaranteed order, while method
        /// tokens follow the order in which the methods sit in the type's metadata.
        /// </summary>
        private static MethodInfo[] InDeclarationOrder(Type type)
        {
            return type.GetMethods().OrderBy(m => m.MetadataToken).ToArray();
        }

        [Fact]
        public void CardReaderMembersKeepTheirVtableOrderAndDispIds()
        {
            int[] expected =
            {
                -512, -512, -512, 1, 13, 11, 12, 15, 18, 19, 20, 21, 22, 23, 24, 25, 9, 10, 14, 27, 28, 29,
                30, 31, 32, 33, 34, 36, 37, 38, 39, 41, 44, 45, 46, 47, 48, 49, 50, 51, 52, 201, 202, 204,
            };
            // A method without a DispId attribute gives null here, so reading Value throws and the
            // test fails instead of reporting a mismatch.
            var actual = InDeclarationOrder(typeof(ICardReader)).Select(m => m.GetCustomAttribute<DispIdAttribute>().Value);
            Assert.Equal(expected, actual);
        }

        [Fact]
        public void EventsKeepTheirDispIdsAndPreserveSig()
        {
            var events = InDeclarationOrder(typeof(ICardReaderEvents));
            Assert.Equal(new[] { "OnClick", "OnKeyPress", "OnCIR" }, events.Select(m => m.Name));
            Assert.Equal(new[] { 1, 8, 2 }, events.Select(m => m.GetCustomAttribute<DispIdAttribute>().Value));
            // Only the first two events are expected to carry PreserveSig; the flag is read by
            // masking the method's implementation flags.
            Assert.Equal(new[] { true, true, false },
                events.Select(m => (m.MethodImplementationFlags & MethodImplAttributes.PreserveSig) != 0));
        }

        [Fact]
        public void SegmentIdsCastToTheSegIdNumbers()
        {
            Assert.Equal(3, (int)SegmentID.Locker);
            Assert.Equal(2, (int)SegmentID.Cash1);
            Assert.Equal(5, (int)SegmentID.Cash2);
            Assert.Equal(1, (int)SegmentID.User);
        }
    }
}
