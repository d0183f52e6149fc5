using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using ToolCubeBoard;
using ValviVik.ATR.Data;
using ValviVik.ATR.Hardware;
using Xunit;

namespace ToolCubeMachine.Tests
{
    public class ToolCubeTests
    {
        /// <summary>
        /// Records live in a static store that outlasts each test, so each crib-bin starts with the
        /// test's own crib to keep clear of other tests' records.
        /// </summary>
        private static void Stock(string cribBin, int binQuantity, int defaultQuantity, int capacity = 30)
        {
            STATION.Put(cribBin, new STATION { BinQuantity = binQuantity, EffectiveDefaultQty = defaultQuantity, BinCapacity = capacity, Description1 = "Drill " + cribBin });
        }

        // The address byte of a drawer (row and column) and the last vend's position.
        private static byte Address(int drawer) => (byte)(0x80 + (drawer - 1) / 5 * 16 + (drawer - 1) % 5);
        /// <summary>
        /// The data byte of the last vend packet less 0x80; for example, 0x82 gives 2.
        /// </summary>
        private static byte Position(Rig rig) => (byte)(rig.Sent('V').Last()[6] - 0x80);

        [Fact]
        public void Issue_SendsSpeedBumpThenVendsAtTheDrawersPosition()
        {
            using Rig rig = new Rig(10);
            Stock("10-5-2-3", 20, 5);

            Assert.True(rig.Cube.Issue("10-5-2-3", 2, 20));

            byte[][] packets = rig.Board.Received.ToArray();
            int vend = Array.FindIndex(packets, p => p[4] == 'V');
            // For "10-5-2-3" the drawer is 5, so Address(5) = 0x80 + 0·16 + 4 = 0x84. The 'H'
            // packet just before the vend carries 0xC4, which is 0xC0 + 4, the default bump of 4,
            // in the form the speed-bump test expects for 10 (0xCA).
            Assert.Equal(new byte[] { (byte)'H', Address(5), 0xC4 }, packets[vend - 1][4..7]);
            // Byte 3 is 0x80 + station 2 = 0x82. The data 0x82 is position 2, expected for an
            // issue of 2 from a bin of 20.
            Assert.Equal(new byte[] { 0x02, 0x30, 0x30, 0x80 + Rig.Station, (byte)'V', Address(5), 0x82 }, packets[vend][0..7]);
            Assert.Equal(0x03, packets[vend][9]);

            // A vend packet that the board does not take fails the issue, though the board is idle.
            rig.Board.IgnoreNext('V');
            Assert.False(rig.Cube.Issue("10-5-2-3", 2, 20));
            Assert.Contains("Unspecified error", rig.Output.ToString());
        }

        [Fact]
        public void Count_OpensTheDrawerForCount_AndAGroupAsksWhichDrawer()
        {
            using Rig rig = new Rig(11);
            Stock("11-5-2-3", 20, 5);
            Stock("11-5-2-3-G3", 20, 5);

            Assert.True(rig.Cube.Issue("11-5-2-3", 0, 20));
            // A count sends 'O' instead of 'V', with data 0xFF rather than a position.
            Assert.Equal(new byte[] { (byte)'O', Address(5), 0xFF }, rig.Sent('O').Last()[4..7]);

            // Console.In answers the "Enter group drawer index" prompt of the G3 bin.
            Console.SetIn(new StringReader("2\n"));
            Assert.True(rig.Cube.Issue("11-5-2-3-G3", 0, 20));
            Assert.Contains("Enter group drawer index", rig.Output.ToString());
            // Index 2 is expected at drawer 6, Address(6) = 0x80 + 1·16 + 0 = 0x90.
            Assert.Equal(Address(6), rig.Sent('O').Last()[5]);

            Console.SetIn(new StringReader("9\n"));
            Assert.True(rig.Cube.Issue("11-5-2-3-G3", 0, 20));
            // An index of 9, past the group of three, is expected at drawer 7 rather than refused.
            Assert.Equal(Address(7), rig.Sent('O').Last()[5]);
        }

        [Fact]
        public void ReturnAndRedo_VendWithoutTheStepOfAnIssue()
        {
            using Rig rig = new Rig(12);
            Stock("12-5-2-3", 10, 5);

            Assert.True(rig.Cube.Issue("12-5-2-3", 1, 10));
            // With 10 in the bin, an issue of 1 is expected at position 4 and a return of 1 at
            // position 2. A redo repeats the last position.
            Assert.Equal(4, Position(rig));
            Assert.True(rig.Cube.Return("12-5-2-3", 1));
            Assert.Equal(2, Position(rig));
            Assert.True(rig.Cube.Redo("12-5-2-3"));
            Assert.Equal(2, Position(rig));
            // A crib-bin with no record and no earlier vend is expected to make Redo fail.
            Assert.False(rig.Cube.Redo("12-9"));
        }

        [Fact]
        public void Adjust_Succeeds()
        {
            using Rig rig = new Rig(13);
            // Adjust is expected to succeed though this bin has no stored record.
            Assert.True(rig.Cube.Adjust("13-5-2-3", 7));
        }

        [Fact]
        public void Choose_OnlyForOneCompartmentUngroupedBins_OrExtendedCube()
        {
            using Rig rig = new Rig(14);
            // A last number of 1 allows the user to choose, while a -G suffix or a last number of
            // 3 does not, until ExtendedCube is set.
            Assert.True(rig.Cube.UserChoosesIssueQuantity("14-5-2-1"));
            Assert.False(rig.Cube.UserChoosesIssueQuantity("14-5-2-1-G2"));
            Assert.False(rig.Cube.UserChoosesIssueQuantity("14-5-2-3"));

            rig.Settings.ExtendedCube = true;
            Assert.True(rig.Cube.UserChoosesIssueQuantity("14-5-2-3"));
        }

        [Fact]
        public void Status_FollowsTheBoardsAnswer()
        {
            using Rig rig = new Rig(15);
            // The board's own idle answer, Active | HomePosition, is expected as Success, and the
            // first query sends one 'H' packet to drawer 5.
            Assert.Equal(HardwareStatus.Success, rig.Cube.HardwareInterface.QueryStatus("15-5"));
            Assert.Equal(Address(5), rig.Sent('H').Single()[5]);

            rig.Board.AnswerNext(ControllerBoard.Active);
            // Active without HomePosition is expected as an open drawer. HomePosition without
            // Active, or idle with SpeedFault, is expected as a failed request.
            Assert.Equal(HardwareStatus.DrawerIsOpen, rig.Cube.HardwareInterface.QueryStatus("15-5"));
            rig.Board.AnswerNext(ControllerBoard.HomePosition);
            Assert.Equal(HardwareStatus.RequestHasFailed, rig.Cube.HardwareInterface.QueryStatus("15-5"));
            rig.Board.AnswerNext(ControllerBoard.Active | ControllerBoard.HomePosition | ControllerBoard.SpeedFault);
            Assert.Equal(HardwareStatus.RequestHasFailed, rig.Cube.HardwareInterface.QueryStatus("15-5"));
        }

        [Fact]
        public void Reset_SendsR()
        {
            using Rig rig = new Rig(16);
            Assert.True((bool)rig.Interface.ResetControllerBoard());
            Assert.Single(rig.Sent('R'));
        }

        [Fact]
        public void Settings_AreKeptPerCrib_AndAnswerTheSettingsEditor()
        {
            using Rig rig = new Rig(17);
            rig.Settings.SpeedBump = 9;
            // A crib's settings are its own: changing crib 17 leaves the default and crib 18 at 4.
            Assert.Equal(9, ((Properties.Settings)Properties.Settings.Default.GetCribSettings(17, typeof(ToolCube))).SpeedBump);
            Assert.Equal(4, Properties.Settings.Default.SpeedBump);
            Assert.Equal(4, ((Properties.Settings)Properties.Settings.Default.GetCribSettings(18, typeof(ToolCube))).SpeedBump);

            // The lowercase "comport" is expected to be found as read-only. Only ComPort offers
            // choices, and SpeedBump gives null.
            Assert.True(rig.Settings.IsReadOnly("comport"));
            Assert.False(rig.Settings.IsReadOnly("SpeedBump"));
            Assert.True(rig.Settings.IsBrowsable("LockDrawer"));
            Assert.False(rig.Settings.IsBrowsable("MaxCompartments"));
            Assert.Equal(SerialPort.GetPortNames(), rig.Settings.GetChoices("ComPort").Select(c => c.Value));
            Assert.Null(rig.Settings.GetChoices("SpeedBump"));
        }

        [Fact]
        public void NoMachineMode_IssuesWithoutSending()
        {
            using Rig rig = new Rig(19, "DEBUG");
            Stock("19-5-2-3", 20, 5);
            Assert.True(rig.Cube.Issue("19-5-2-3", 1, 20));
            // With ComPort DEBUG the issue is expected to succeed with no packet reaching the
            // board.
            Assert.Empty(rig.Board.Received);
        }

        [Fact]
        public void BadCribBin_ReportsAndVendsNothing()
        {
            using Rig rig = new Rig(20);
            Stock("20-x-2", 20, 5);
            // Record.Exception lets the test go on whether or not Issue throws. Only the message
            // and the absence of 'V' and 'O' packets are checked.
            Record.Exception(() => rig.Cube.Issue("20-x-2", 1, 20));
            Assert.Contains("Unable to open bin 20-x-2", rig.Output.ToString());
            Assert.Empty(rig.Sent('V'));
            Assert.Empty(rig.Sent('O'));
        }

        [Fact]
        public void Position_OfExtendedCubeAndOnePocketBins()
        {
            using Rig rig = new Rig(21);
            Stock("21-5-2-3", 18, 5);
            Stock("21-5-7-1", 18, 5);

            rig.Settings.ExtendedCube = true;
            Assert.True(rig.Cube.Issue("21-5-2-3", 2, 18));
            // With ExtendedCube, an issue of 2 from 18 is expected at position 4. With
            // CubeOnePocket, an issue of 1 from "21-5-7-1" is expected at position 7.
            Assert.Equal(4, Position(rig));

            rig.Settings.ExtendedCube = false;
            rig.Settings.CubeOnePocket = true;
            Assert.True(rig.Cube.Issue("21-5-7-1", 1, 18));
            Assert.Equal(7, Position(rig));
        }

        [Fact]
        public void GroupedBin_OpensTheDrawerOfItsQuantity_WithinTheGroup()
        {
            using Rig rig = new Rig(22);
            Stock("22-5-2-3-G3", 30, 5);

            // From 30 in the group, the issue is expected at drawer 6. The redo moves on to drawer
            // 7 at position 6, and an issue with 100 in the bin stays on drawer 7 at position 2.
            Assert.True(rig.Cube.Issue("22-5-2-3-G3", 1, 30));
            Assert.Equal(Address(6), rig.Sent('V').Last()[5]);
            Assert.True(rig.Cube.Redo("22-5-2-3-G3"));
            Assert.Equal(Address(7), rig.Sent('V').Last()[5]);
            Assert.Equal(6, Position(rig));
            Assert.True(rig.Cube.Issue("22-5-2-3-G3", 1, 100));
            Assert.Equal(Address(7), rig.Sent('V').Last()[5]);
            Assert.Equal(2, Position(rig));
        }

        [Fact]
        public void CribBin_DepthAndCompartmentsAreClampedToTheDrawer()
        {
            using Rig rig = new Rig(23);
            Stock("23-5-20-1", 5, 5);
            Stock("23-5-3-6", 100, 5);

            // A second number of 20 is expected to give position 12, and six compartments with 100
            // in the bin to give position 3.
            Assert.True(rig.Cube.Issue("23-5-20-1", 1, 5));
            Assert.Equal(12, Position(rig));
            Assert.True(rig.Cube.Issue("23-5-3-6", 1, 100));
            Assert.Equal(3, Position(rig));
        }

        [Fact]
        public void SpeedBump_IsEncodedAndCapped()
        {
            using Rig rig = new Rig(24);
            foreach (int bump in new[] { 0, 10, 40 })
            {
                rig.Settings.SpeedBump = bump;
                rig.Interface.SetSpeedBump(rig.Interface.GetHardwareAddressFromCribBin("24-5"));
            }
            // A bump of 0 is expected as 0x80, 10 as 0xC0 + 10 = 0xCA, and 40 as 0xDF, which is
            // 0xC0 + 31.
            Assert.Equal(new byte[] { 0x80, 0xCA, 0xDF }, rig.Sent('H').Select(p => p[6]));
        }

        [Fact]
        public void PreVend_ChecksAnOpenDrawerThreeTimes()
        {
            using Rig rig = new Rig(25);
            Stock("25-5-2-3", 20, 5);

            // A single Active answer before the vend is expected not to stop the issue.
            rig.Board.AnswerNext(ControllerBoard.Active);
            Assert.True(rig.Cube.Issue("25-5-2-3", 1, 20));

            // Three open-drawer answers in a row are expected to stop it. That means three status
            // requests, no second vend, the push-in message twice and the drawer-open message.
            rig.Board.AnswerNext(ControllerBoard.Active, ControllerBoard.Active, ControllerBoard.Active);
            // Output is cleared so that the message count below covers only this issue.
            rig.Output.GetStringBuilder().Clear();
            int before = rig.Sent('S').Length;
            Assert.False(rig.Cube.Issue("25-5-2-3", 1, 20));
            Assert.Equal(3, rig.Sent('S').Length - before);
            Assert.Single(rig.Sent('V'));
            string output = rig.Output.ToString();
            Assert.Equal(2, output.Split("Please push it in completely").Length - 1);
            Assert.Contains("Either a drawer is open", output);
        }

        [Fact]
        public void VendSelection_ReportsLostCommunication_AndLogsASpeedFault()
        {
            using Rig rig = new Rig(26);
            Stock("26-5-2-3", 20, 5);

            // The pre-vend check sees idle, then the post-vend status lacks Active. The issue is
            // expected to fail as lost communication and to end with a reset packet.
            rig.Board.AnswerNext(ControllerBoard.Active | ControllerBoard.HomePosition, ControllerBoard.HomePosition);
            Assert.False(rig.Cube.Issue("26-5-2-3", 1, 20));
            Assert.Contains("Unable to communicate with ToolCube", rig.Output.ToString());
            Assert.Equal((byte)'R', rig.Board.Received.Last()[4]);

            // A speed fault after the vend still counts as an issue. It is expected to be shown
            // and logged as a warning from TOOLCUBE with the bin's description.
            rig.Board.AnswerNext(ControllerBoard.Active | ControllerBoard.HomePosition, ControllerBoard.Active | ControllerBoard.SpeedFault);
            Assert.True(rig.Cube.Issue("26-5-2-3", 1, 20));
            Assert.Contains("The drawer was opened too quickly", rig.Output.ToString());
            Assert.Contains("Event log Warning [TOOLCUBE]", rig.Output.ToString());
            Assert.Contains("Drill 26-5-2-3", rig.Output.ToString());
        }

        [Fact]
        public void ResetAfterAllOpens_ResetsAfterAGoodVend()
        {
            using Rig rig = new Rig(27);
            Stock("27-5-2-3", 20, 5);

            Assert.True(rig.Cube.Issue("27-5-2-3", 1, 20));
            // Without ResetAfterAllOpens, the last packet of a good vend is a status request; with
            // it, the last packet is a reset.
            Assert.Equal((byte)'S', rig.Board.Received.Last()[4]);
            rig.Settings.ResetAfterAllOpens = true;
            Assert.True(rig.Cube.Issue("27-5-2-3", 1, 20));
            Assert.Equal((byte)'R', rig.Board.Received.Last()[4]);
        }
    }
}
