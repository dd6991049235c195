/*
 * Exposes a natively allocated data model to data binding. ViewModel holds the pointer to the
 * model, and each nested wrapper class holds a pointer to one header, multisample, index or
 * sample, which it gets by passing that model to NativeMethods. Every wrapper property reads its
 * value through a NativeMethods call on the stored pointer, so no native value is cached in
 * managed fields. The few setters forward to native setters and raise change notification only
 * when those return true; header edits also mark the whole model modified. Reset methods re-point
 * existing wrappers, and Dispose tears down and frees the native model.
 */
using Dorvonia.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using std;

namespace Brilelix.Core {
    /// <summary>
    /// Owns the native model pointer, and every nested wrapper takes an instance of this class to
    /// reach that pointer through GetDataModel.
    /// </summary>
    public class ViewModel : BindableBase, IDisposable {
        /// <summary>
        /// Wraps the model's header: only Unknown1 and Unknown2 can be written, while
        /// MultisampleCount, IndexCount and SampleCount are read-only views of native state.
        /// </summary>
        public class MetaImageHeader : BindableBase {
            private ViewModel _viewModel;

            /// <summary>
            /// Fetched once in the constructor; this class has no Reset, so it keeps pointing at
            /// the header of the model it was built from.
            /// </summary>
            private unsafe DataModel.MetaImageHeader* _header;

            public unsafe uint Unknown1 {
                get {
                    return NativeMethods.GetUnknown1(_header);
                }
                // The native setter returns a bool, and only a true result flags the model as
                // edited and announces the change; a false result leaves IsModified and listeners
                // untouched.
                set {
                    if (NativeMethods.SetUnknown1(_header, value)) {
                        _viewModel.IsModified = true;
                        base.OnPropertyChanged("Unknown1");
                    }
                }
            }

            public unsafe uint MultisampleCount {
                get {
                    return NativeMethods.GetMultisampleCount(_header);
                }
            }

            public unsafe uint Unknown2 {
                get {
                    return NativeMethods.GetUnknown2(_header);
                }
                // Same rule as Unknown1: IsModified and the notification follow only a true result
                // from the native setter.
                set {
                    if (NativeMethods.SetUnknown2(_header, value)) {
                        _viewModel.IsModified = true;
                        base.OnPropertyChanged("Unknown2");
                    }
                }
            }

            public unsafe uint IndexCount {
                get {
                    return NativeMethods.GetIndexCount(_header);
                }
            }

            public unsafe uint SampleCount {
                get {
                    return NativeMethods.GetSampleCount(_header);
                }
            }

            /// <summary>
            /// viewModel must already hold its data model, because the header pointer is taken from
            /// it here.
            /// </summary>
            public unsafe MetaImageHeader(ViewModel viewModel) {
                _viewModel = viewModel;
                _header = NativeMethods.GetMetaImageHeader(viewModel.GetDataModel());
            }

            /// <summary>
            /// Lets callers raise change notification for properties with no setter, such as the
            /// three counts, after the native values under them change.
            /// </summary>
            public void UpdateProperty(string propertyName) {
                base.OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Wraps one multisample and mirrors its run of consecutive index entries as Index
        /// wrappers.
        /// </summary>
        public class Multisample : BindableBase {
            private ViewModel _viewModel;

            private int _multisampleId;

            private unsafe DataModel.Multisample* _multisample;

            /// <summary>
            /// Holds one Index per entry, from StartIndex through StartIndex + IndexCount - 1, in
            /// that order; ResetIndices depends on this count and order.
            /// </summary>
            private ObservableCollection<Index> _indices;

            public unsafe int StartIndex {
                get {
                    return NativeMethods.GetStartIndex(_multisample);
                }
            }

            public unsafe int IndexCount {
                get {
                    return NativeMethods.GetIndexCount(_multisample);
                }
            }

            public unsafe int OffsetCount {
                get {
                    return NativeMethods.GetOffsetCount(_multisample);
                }
            }

            public ObservableCollection<Index> Indices {
                get {
                    return _indices;
                }
                set {
                    base.SetProperty(ref _indices, value, "Indices");
                }
            }

            public unsafe Multisample(ViewModel viewModel, int multisampleId) {
                _viewModel = viewModel;
                _multisampleId = multisampleId;
                _multisample = NativeMethods.GetMultisample(viewModel.GetDataModel(), multisampleId);
                _indices = new ObservableCollection<Index>();
                // Builds the wrappers by position: with StartIndex 5 and IndexCount 3 it adds
                // Index wrappers for ids 5, 6 and 7. The if guard stops the do-while from adding
                // an entry when IndexCount is 0 or negative. IndexCount and StartIndex are read
                // again from native code on every pass.
                int num = 0;
                if (0 < IndexCount) {
                    do {
                        Indices.Add(new Index(_viewModel, StartIndex + num++));
                    }
                    while (num < IndexCount);
                }
            }

            /// <summary>
            /// Re-points this wrapper at another multisample without touching Indices or raising
            /// notifications; ResetIndices must follow to move the existing Index wrappers to the
            /// new StartIndex, and UpdateProperty to refresh bound values.
            /// </summary>
            public unsafe void Reset(int multisampleId) {
                _multisampleId = multisampleId;
                _multisample = NativeMethods.GetMultisample(_viewModel.GetDataModel(), multisampleId);
            }

            /// <summary>
            /// Reuses the existing Index wrappers instead of rebuilding the collection, so it
            /// requires the same entry count and throws when the native IndexCount no longer equals
            /// Indices.Count.
            /// </summary>
            public void ResetIndices() {
                if (IndexCount != Indices.Count) {
                    throw new Exception("Multisample tree is corrupted.");
                }
                int num = 0;
                if (0 < IndexCount) {
                    do {
                        // C# evaluates left to right, so Indices[num] and StartIndex + num both
                        // use num before the increment: with StartIndex 10, entry 0 is re-pointed
                        // at id 10, entry 1 at id 11, and so on.
                        Indices[num].Reset(StartIndex + num++);
                    }
                    while (num < IndexCount);
                }
            }

            public void UpdateProperty(string propertyName) {
                base.OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Wraps one index entry: every property is read-only and goes through the stored pointer,
        /// and the index id itself is not kept in managed state.
        /// </summary>
        public class Index : BindableBase {
            private ViewModel _viewModel;

            private unsafe DataModel.Index* _index;

            public unsafe int SampleId {
                get {
                    return NativeMethods.GetSampleId(_index);
                }
            }

            public unsafe int Bank {
                get {
                    return NativeMethods.GetBank(_index);
                }
            }

            public unsafe int TopKey {
                get {
                    return NativeMethods.GetTopKey(_index);
                }
            }

            public unsafe int OriginalKey {
                get {
                    return NativeMethods.GetOriginalKey(_index);
                }
            }

            public unsafe bool ConstantPitch {
                [return: MarshalAs(UnmanagedType.U1)]
                get {
                    return NativeMethods.GetConstantPitch(_index);
                }
            }

            public unsafe int Pitch {
                get {
                    return NativeMethods.GetPitch(_index);
                }
            }

            public unsafe int Level {
                get {
                    return NativeMethods.GetLevel(_index);
                }
            }

            public unsafe int Unknown1 {
                get {
                    return NativeMethods.GetUnknown1(_index);
                }
            }

            public unsafe int Unknown2 {
                get {
                    return NativeMethods.GetUnknown2(_index);
                }
            }

            public unsafe int FilterCutoff {
                get {
                    return NativeMethods.GetFilterCutoff(_index);
                }
            }

            public unsafe int FilterResonance {
                get {
                    return NativeMethods.GetFilterResonance(_index);
                }
            }

            public unsafe int FadeInTime {
                get {
                    return NativeMethods.GetFadeInTime(_index);
                }
            }

            public unsafe int Unknown3 {
                get {
                    return NativeMethods.GetUnknown3(_index);
                }
            }

            public unsafe int LevelBoost {
                get {
                    return NativeMethods.GetLevelBoost(_index);
                }
            }

            public unsafe int LowBoost {
                get {
                    return NativeMethods.GetLowBoost(_index);
                }
            }

            public unsafe int EqLow {
                get {
                    return NativeMethods.GetEqLow(_index);
                }
            }

            public unsafe int EqMid {
                get {
                    return NativeMethods.GetEqMid(_index);
                }
            }

            public unsafe int EqHigh {
                get {
                    return NativeMethods.GetEqHigh(_index);
                }
            }

            public unsafe Index(ViewModel viewModel, int indexId) {
                _viewModel = viewModel;
                _index = NativeMethods.GetIndex(viewModel.GetDataModel(), indexId);
            }

            /// <summary>
            /// Swaps only the pointer; bound views pick up the new values once change notification
            /// is raised, for example through UpdateProperty.
            /// </summary>
            public unsafe void Reset(int indexId) {
                _index = NativeMethods.GetIndex(_viewModel.GetDataModel(), indexId);
            }

            public void UpdateProperty(string propertyName) {
                base.OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Read-only wrapper for one sample's parameters and addresses, which Reset can re-point in
        /// the same way as the other per-item wrappers.
        /// </summary>
        public class Sample : BindableBase {
            private ViewModel _viewModel;

            private int _sampleId;

            private unsafe DataModel.Sample* _sample;

            public unsafe int Pitch {
                get {
                    return NativeMethods.GetPitch(_sample);
                }
            }

            public unsafe int LoopTune {
                get {
                    return NativeMethods.GetLoopTune(_sample);
                }
            }

            public unsafe int Unknown1 {
                get {
                    return NativeMethods.GetUnknown1(_sample);
                }
            }

            public unsafe bool Reverse {
                [return: MarshalAs(UnmanagedType.U1)]
                get {
                    return NativeMethods.GetReverse(_sample);
                }
            }

            public unsafe int Unknown2 {
                get {
                    return NativeMethods.GetUnknown2(_sample);
                }
            }

            public unsafe bool OneShot {
                [return: MarshalAs(UnmanagedType.U1)]
                get {
                    return NativeMethods.GetOneShot(_sample);
                }
            }

            public unsafe bool Boost12dB {
                [return: MarshalAs(UnmanagedType.U1)]
                get {
                    return NativeMethods.GetBoost12dB(_sample);
                }
            }

            public unsafe int Unknown3 {
                get {
                    return NativeMethods.GetUnknown3(_sample);
                }
            }

            public unsafe int EqLow {
                get {
                    return NativeMethods.GetEqLow(_sample);
                }
            }

            public unsafe int EqHigh {
                get {
                    return NativeMethods.GetEqHigh(_sample);
                }
            }

            public unsafe uint StartAddress {
                get {
                    return NativeMethods.GetStartAddress(_sample);
                }
            }

            public unsafe uint EndAddress {
                get {
                    return NativeMethods.GetEndAddress(_sample);
                }
            }

            public unsafe uint LoopAddress {
                get {
                    return NativeMethods.GetLoopAddress(_sample);
                }
            }

            public unsafe uint Offset1Address {
                get {
                    return NativeMethods.GetOffset1Address(_sample);
                }
            }

            public unsafe uint Unknown4 {
                get {
                    return NativeMethods.GetUnknown4(_sample);
                }
            }

            public unsafe uint Unknown5 {
                get {
                    return NativeMethods.GetUnknown5(_sample);
                }
            }

            public unsafe uint Offset2Address {
                get {
                    return NativeMethods.GetOffset2Address(_sample);
                }
            }

            public unsafe uint Offset3Address {
                get {
                    return NativeMethods.GetOffset3Address(_sample);
                }
            }

            public unsafe uint Offset4Address {
                get {
                    return NativeMethods.GetOffset4Address(_sample);
                }
            }

            public unsafe uint Offset5Address {
                get {
                    return NativeMethods.GetOffset5Address(_sample);
                }
            }

            public unsafe uint Offset6Address {
                get {
                    return NativeMethods.GetOffset6Address(_sample);
                }
            }

            public unsafe uint Offset7Address {
                get {
                    return NativeMethods.GetOffset7Address(_sample);
                }
            }

            public unsafe uint Offset8Address {
                get {
                    return NativeMethods.GetOffset8Address(_sample);
                }
            }

            public unsafe uint BufferAddress {
                get {
                    return NativeMethods.GetBufferAddress(_sample);
                }
            }

            public unsafe uint BufferSize {
                get {
                    return NativeMethods.GetBufferSize(_sample);
                }
            }

            public unsafe Sample(ViewModel viewModel, int sampleId) {
                _viewModel = viewModel;
                _sampleId = sampleId;
                _sample = NativeMethods.GetSample(viewModel.GetDataModel(), sampleId);
            }

            /// <summary>
            /// Re-points the wrapper without raising notifications; callers raise them through
            /// UpdateProperty.
            /// </summary>
            public unsafe void Reset(int sampleId) {
                _sampleId = sampleId;
                _sample = NativeMethods.GetSample(_viewModel.GetDataModel(), sampleId);
            }

            public void UpdateProperty(string propertyName) {
                base.OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Owned by this instance and released in ReleaseDataModel; every wrapper pointer comes
        /// from passing this value to NativeMethods.
        /// </summary>
        private unsafe DataModel* _dataModel;

        private string _currentPathName;

        private MetaImageHeader _header;

        private ObservableCollection<string> _sampleNames;

        private ObservableCollection<Sample> _samples;

        private ObservableCollection<Multisample> _multisamples;

        /// <summary>
        /// Set true by the MetaImageHeader setters after a native write returns true.
        /// </summary>
        private bool _isModified;

        private ObservableCollection<string> _audioOutputDeviceNames;

        public string CurrentPathName {
            get {
                return _currentPathName;
            }
            set {
                SetProperty(ref _currentPathName, value, "CurrentPathName");
            }
        }

        public MetaImageHeader Header {
            get {
                return _header;
            }
            set {
                SetProperty(ref _header, value, "Header");
            }
        }

        public ObservableCollection<Multisample> Multisamples {
            get {
                return _multisamples;
            }
            set {
                SetProperty(ref _multisamples, value, "Multisamples");
            }
        }

        public ObservableCollection<Sample> Samples {
            get {
                return _samples;
            }
            set {
                SetProperty(ref _samples, value, "Samples");
            }
        }

        public ObservableCollection<string> SampleNames {
            get {
                return _sampleNames;
            }
            set {
                SetProperty(ref _sampleNames, value, "SampleNames");
            }
        }

        /// <summary>
        /// Read-only; its change notification comes from RefreshTotalSampleDataSize.
        /// </summary>
        public unsafe uint TotalSampleDataSize {
            get {
                return NativeMethods.GetTotalSampleDataSize(GetDataModel());
            }
        }

        public bool IsModified {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return _isModified;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                SetProperty(ref _isModified, value, "IsModified");
            }
        }

        /// <summary>
        /// The native getter and setter here take no model argument. Notification follows only a
        /// true result from SetFullEditMode, and unlike header edits this does not set IsModified.
        /// </summary>
        public unsafe bool IsFullEditMode {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                GetDataModel();
                return NativeMethods.GetFullEditMode();
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                GetDataModel();
                if (NativeMethods.SetFullEditMode(value)) {
                    OnPropertyChanged("IsFullEditMode");
                }
            }
        }

        public ObservableCollection<string> AudioOutputDeviceNames {
            get {
                return _audioOutputDeviceNames;
            }
            set {
                SetProperty(ref _audioOutputDeviceNames, value, "AudioOutputDeviceNames");
            }
        }

        /// <summary>
        /// Changing the output device is not counted as an edit: IsModified stays as it is, and the
        /// notification depends on the native setter returning true.
        /// </summary>
        public unsafe int SelectedAudioOutputDeviceId {
            get {
                return NativeMethods.GetSelectedAudioOutputDeviceId(GetDataModel());
            }
            set {
                if (NativeMethods.SetSelectedAudioOutputDeviceId(GetDataModel(), value)) {
                    OnPropertyChanged("SelectedAudioOutputDeviceId");
                }
            }
        }

        /// <summary>
        /// Same pattern as the device id: the notification is raised only on a true result, and
        /// IsModified is left alone.
        /// </summary>
        public unsafe bool IsAudioOutputDeviceActive {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return NativeMethods.GetAudioOutputDeviceActive(GetDataModel());
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                if (NativeMethods.SetAudioOutputDeviceActive(GetDataModel(), value)) {
                    OnPropertyChanged("IsAudioOutputDeviceActive");
                }
            }
        }

        /// <summary>
        /// The managed-dispose path does nothing beyond ReleaseDataModel.
        /// </summary>
        private void Destroy() {
            ReleaseDataModel();
        }

        /// <summary>
        /// Runs the native teardown on the model before its memory is freed, because the teardown
        /// call still needs the object. Setting the field to null afterwards makes a second call a
        /// no-op, so both Dispose paths can run without freeing the model twice.
        /// </summary>
        private unsafe void ReleaseDataModel() {
            if (GetDataModel() != null) {
                DataModel* dataModel = GetDataModel();
                if (dataModel != null) {
                    NativeMethods.DestroyDataModel(dataModel);
                    NativeMethods.Delete((void*)dataModel);
                }
                _dataModel = null;
            }
        }

        /// <summary>
        /// Returns null after ReleaseDataModel has run; the wrappers, the properties and the
        /// release logic all reach the model through this method.
        /// </summary>
        public unsafe DataModel* GetDataModel() {
            return _dataModel;
        }

        /// <summary>
        /// Asks native code to recompute the total and raises TotalSampleDataSize only when that
        /// call returns true.
        /// </summary>
        public unsafe void RefreshTotalSampleDataSize() {
            if (NativeMethods.RefreshTotalSampleDataSize(GetDataModel())) {
                UpdateProperty("TotalSampleDataSize");
            }
        }

        /// <summary>
        /// Raises notification for any named property, which covers properties such as
        /// TotalSampleDataSize that have no setter to raise it themselves.
        /// </summary>
        public void UpdateProperty(string propertyName) {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Both branches end in ReleaseDataModel; the disposing flag only decides whether it is
        /// reached through Destroy.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                Destroy();
            }
            else {
                ReleaseDataModel();
            }
        }

        /// <summary>
        /// Suppresses finalization because the native model has already been released by this
        /// point.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
