/*
 * Wraps a pointer to the native image's meta header and exposes its counters as read-only bindable
 * properties. Each getter reads the native field through Module1 on demand, so bound values
 * refresh only when other code, such as MultisampleViewModel after index edits, calls
 * RaisePropertyChanged here. The pointer is borrowed: disposal frees nothing, so the header memory
 * must stay valid for as long as this object is read.
 */
using System;
using Brilelix.Core.DataModels;
using Dorvonia.ComponentModel;

namespace Brilelix.Core.ViewModels
{
    public class MetaImageHeaderViewModel : BindableBase, IDisposable
    {
        private unsafe KromeSampleImage.MetaImageHeader* _metaImageHeader;
        private MainWindowViewModel _mainWindowViewModel;

        public unsafe uint Unknown1
        {
            get { return Module1.MetaImageHeader_Unknown1_Get(MetaImageHeader); }
        }
        public unsafe uint MultisampleCount
        {
            get { return Module1.MetaImageHeader_MultisampleCount_Get(MetaImageHeader); }
        }
        public unsafe uint Unknown2
        {
            get { return Module1.MetaImageHeader_Unknown2_Get(MetaImageHeader); }
        }
        public unsafe uint IndexCount
        {
            get { return Module1.MetaImageHeader_IndexCount_Get(MetaImageHeader); }
        }
        public unsafe uint SampleCount
        {
            get { return Module1.MetaImageHeader_SampleCount_Get(MetaImageHeader); }
        }

        public unsafe MetaImageHeaderViewModel(KromeSampleImage.MetaImageHeader* metaImageHeader, MainWindowViewModel mainWindowViewModel)
        {
            _metaImageHeader = metaImageHeader;
            _mainWindowViewModel = mainWindowViewModel;
        }

        private void DisposeManaged()
        {
            DisposeNative();
        }

        private void DisposeNative()
        {
        }

        /// <summary>
        /// Internal so that sibling view models can signal that a header counter such as IndexCount
        /// has changed on the native side.
        /// </summary>
        internal void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        private unsafe KromeSampleImage.MetaImageHeader* MetaImageHeader
        {
            get { return _metaImageHeader; }
        }
        private MainWindowViewModel MainWindowViewModel
        {
            get { return _mainWindowViewModel; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                DisposeNative();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
