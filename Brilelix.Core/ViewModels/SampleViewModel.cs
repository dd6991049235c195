/*
 * Exposes one native sample record to bindable UI code. Every property reads or writes the record
 * through the double pointer in _sample, so edits land in native memory at once. Setters that
 * change a value raise change notification under their own property name and mark
 * MainWindowViewModel as modified. The sample's position in MainWindowViewModel.Samples serves as
 * its number for playback and export. ActualStartAddress and ActualEndAddress are snapshots that
 * change only when UpdateActualAddresses runs.
 */
using System;
using Brilelix.Core.DataModels;
using Brilelix.Core.IO;
using Dorvonia.ComponentModel;
using Native;

namespace Brilelix.Core.ViewModels
{
    public class SampleViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// A handle; the Sample property dereferences it on every read.
        /// </summary>
        private unsafe SampleHandle* _sample;
        /// <summary>
        /// Supplies the Samples list used for numbering, the image used for export, playback, and
        /// the IsModified flag.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Snapshot of StartAddress. Setting StartAddress leaves it unchanged and raises no
        /// notification for ActualStartAddress.
        /// </summary>
        private uint _actualStartAddress;
        private uint _actualEndAddress;

        internal unsafe SampleViewModel(SampleHandle* sample, MainWindowViewModel mainWindowViewModel)
        {
            _sample = sample;
            _mainWindowViewModel = mainWindowViewModel;
            // Makes the snapshot equal the current start and end, so both Actual properties hold
            // real values before any later update.
            UpdateActualAddresses();
        }

        /// <summary>
        /// Returns -1 once this sample has left MainWindowViewModel.Samples.
        /// </summary>
        public int Number
        {
            // IndexOf is a linear search, so each read costs time in proportion to the number of
            // samples.
            get { return MainWindowViewModel.Samples.IndexOf(this); }
        }
        public unsafe string Name
        {
            get { return Module1.Sample_Name_Get(Sample); }
            set
            {
                // Compares with the name currently in native memory, so assigning the same name
                // raises nothing and leaves IsModified alone.
                if (Name != value)
                {
                    // A null name is written as an empty string.
                    Module1.Sample_Name_Set(Sample, value ?? "");
                    // CallerMemberName supplies "Name" as the property name here.
                    OnSampleFieldChanged();
                }
            }
        }
        public unsafe uint StartAddress
        {
            get { return Sample->StartAddress; }
            // Passes the native field by reference, so SetAddress writes straight into the record.
            // Every address setter below follows the same pattern.
            set { SetAddress(ref Sample->StartAddress, value); }
        }
        public unsafe uint EndAddress
        {
            get { return Sample->EndAddress; }
            set { SetAddress(ref Sample->EndAddress, value); }
        }
        public unsafe uint LoopAddress
        {
            get { return Sample->LoopAddress; }
            set { SetAddress(ref Sample->LoopAddress, value); }
        }
        public unsafe uint Offset1Address
        {
            get { return Sample->Offset1Address; }
            set { SetAddress(ref Sample->Offset1Address, value); }
        }
        public unsafe uint Offset2Address
        {
            get { return Sample->Offset2Address; }
            set { SetAddress(ref Sample->Offset2Address, value); }
        }
        public unsafe uint Offset3Address
        {
            get { return Sample->Offset3Address; }
            set { SetAddress(ref Sample->Offset3Address, value); }
        }
        public unsafe uint Offset4Address
        {
            get { return Sample->Offset4Address; }
            set { SetAddress(ref Sample->Offset4Address, value); }
        }
        public unsafe uint Offset5Address
        {
            get { return Sample->Offset5Address; }
            set { SetAddress(ref Sample->Offset5Address, value); }
        }
        public unsafe uint Offset6Address
        {
            get { return Sample->Offset6Address; }
            set { SetAddress(ref Sample->Offset6Address, value); }
        }
        public unsafe uint Offset7Address
        {
            get { return Sample->Offset7Address; }
            set { SetAddress(ref Sample->Offset7Address, value); }
        }
        public unsafe uint Offset8Address
        {
            get { return Sample->Offset8Address; }
            set { SetAddress(ref Sample->Offset8Address, value); }
        }
        public unsafe uint BufferAddress
        {
            get { return Sample->BufferAddress; }
        }
        public unsafe uint BufferSize
        {
            get { return Sample->BufferSize; }
        }
        /// <summary>
        /// The range playback uses, as read by the last UpdateActualAddresses.
        /// </summary>
        public uint ActualStartAddress
        {
            get { return _actualStartAddress; }
        }
        public uint ActualEndAddress
        {
            get { return _actualEndAddress; }
        }
        public unsafe int Pitch
        {
            get { return Sample->Pitch; }
        }
        public unsafe int LoopTune
        {
            get { return Sample->LoopTune; }
        }
        public unsafe int Unknown1
        {
            get { return Sample->Unknown1; }
        }
        public unsafe bool Reverse
        {
            // Any nonzero value reads as true. OneShot and Boost12dB below follow the same rule.
            get { return Sample->Reverse != 0; }
        }
        public unsafe int Unknown2
        {
            get { return Sample->Unknown2; }
        }
        public unsafe bool OneShot
        {
            get { return Sample->OneShot != 0; }
        }
        public unsafe bool Boost12dB
        {
            get { return Sample->Boost12dB != 0; }
        }
        public unsafe int Unknown3
        {
            get { return Sample->Unknown3; }
        }
        public unsafe int EqLow
        {
            get { return Sample->EqLow; }
        }
        public unsafe int EqHigh
        {
            get { return Sample->EqHigh; }
        }
        public unsafe uint Unknown4
        {
            get { return Sample->Unknown4; }
        }
        public unsafe uint Unknown5
        {
            get { return Sample->Unknown5; }
        }

        /// <summary>
        /// Writes the sample as a 16-bit mono WAV file.
        /// </summary>
        public unsafe void Export(string path)
        {
            // Hands the exporter the address of the image in the main data model and this sample's
            // list index. That index is -1 once the sample has left the list.
            WaveFile.Export(&MainWindowViewModel.MainDataModel->Image, Number, path);
        }

        /// <summary>
        /// Plays from the start (point 0) or from offset 1 … 8.
        /// </summary>
        public void Play(int point)
        {
            // Index 0 is StartAddress and index n is the nth offset, so Play(3) starts at
            // Offset3Address. A point outside 0..8 throws IndexOutOfRangeException.
            uint[] addresses = { StartAddress, Offset1Address, Offset2Address, Offset3Address, Offset4Address, Offset5Address, Offset6Address, Offset7Address, Offset8Address };
            MainWindowViewModel.PlaySample(Number, addresses[point]);
        }

        public void Stop()
        {
            MainWindowViewModel.StopSample();
        }

        internal unsafe void UpdateActualAddresses()
        {
            // Copies the current start and end out of native memory. Bindings see the new values
            // only if change notification is raised separately.
            _actualStartAddress = Sample->StartAddress;
            _actualEndAddress = Sample->EndAddress;
        }

        internal void RaisePropertyChanged(string propertyName)
        {
            // Lets other code in the assembly raise notifications this class never raises itself,
            // such as for the Actual addresses after UpdateActualAddresses.
            base.RaisePropertyChanged(propertyName);
        }

        private void SetAddress(ref uint address, uint value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Equal values return early, so neither notification nor IsModified is touched.
            if (address != value)
            {
                address = value;
                OnSampleFieldChanged(propertyName);
            }
        }

        private void OnSampleFieldChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
            // Every accepted edit of the name or an address sets the main view model's IsModified
            // flag.
            MainWindowViewModel.IsModified = true;
        }

        private unsafe KromeSampleImage.Sample* Sample
        {
            // _sample points at a pointer to the record. Reading through it on each call means the
            // property follows whatever record that pointer currently holds.
            get { return *(KromeSampleImage.Sample**)_sample; }
        }
        private MainWindowViewModel MainWindowViewModel
        {
            get { return _mainWindowViewModel; }
        }

        public void Dispose()
        {
            // Only suppresses finalization. Nothing in this class frees the memory that _sample
            // points to.
            GC.SuppressFinalize(this);
        }
    }
}
