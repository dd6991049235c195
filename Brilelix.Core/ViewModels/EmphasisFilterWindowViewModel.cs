/*
 * Builds a native model that holds a single channel for one sample, then reads that channel's text
 * back into a managed list. Each change of ViewWidth then samples the main image's words between
 * the sample's start and end addresses into Response. The constructor allocates the native block,
 * and only Dispose frees it: first each channel's text buffer, then the model itself. After that
 * the pointer is set to null, so a second Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using Brilelix.Core.DataModels;
using Dorvonia.ComponentModel;
using Native;

namespace Brilelix.Core.ViewModels
{
    /// <summary>
    /// The impulse response that a sample holds, from StartAddress to EndAddress, fitted to
    /// ViewWidth points, and the text of its channel.
    /// </summary>
    public class EmphasisFilterWindowViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Set to null in Dispose; Dispose uses that null to tell whether the native memory is
        /// already freed.
        /// </summary>
        private unsafe EmphasisFilterDataModel* _emphasisFilterDataModel;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly uint _startAddress;
        private readonly uint _endAddress;
        private double _viewWidth;
        private IList<double> _response = new double[0];

        public unsafe EmphasisFilterWindowViewModel(MainWindowViewModel mainWindowViewModel, SampleViewModel sample)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _startAddress = sample.StartAddress;
            // The clamp keeps _endAddress at or above _startAddress. An inverted range therefore
            // gives a length of zero rather than a uint subtraction that wraps around.
            _endAddress = Math.Max(sample.StartAddress, sample.EndAddress);
            _emphasisFilterDataModel = (EmphasisFilterDataModel*)Module1.@new((ulong)sizeof(EmphasisFilterDataModel));
            var channel = (EmphasisFilterDataModel.Channel*)Module1.@new((ulong)sizeof(EmphasisFilterDataModel.Channel));
            // For a sample "Kick" running from 100 to 300, the text is "Kick: 200 words from 100".
            WideString* text = WideString.From(sample.Name + ": " + (_endAddress - _startAddress) + " words from " + _startAddress);
            // Dereferencing copies the WideString's fields into the channel, so both refer to the
            // same character buffer. Only the WideString shell is deleted next, by its size;
            // Dispose frees the buffer later through Text.Chars.
            channel->Text = *text;
            Module1.delete(text, (ulong)sizeof(WideString));
            _emphasisFilterDataModel->First = channel;
            // First, Last and End bracket an array of exactly one channel. Last is one past the
            // final element, which is the bound that both loops over the channels stop at.
            _emphasisFilterDataModel->Last = _emphasisFilterDataModel->End = channel + 1;
            var channelTexts = new List<string>();
            for (EmphasisFilterDataModel.Channel* item = channel; item < _emphasisFilterDataModel->Last; item++)
            {
                channelTexts.Add(WideString.Read(Module1.ChannelText(item)));
            }
            ChannelTexts = channelTexts;
        }

        public IList<string> ChannelTexts { get; }

        public IList<double> Response
        {
            get { return _response; }
            private set { SetProperty(ref _response, value); }
        }

        /// <summary>
        /// Setting the width refits the response to that many points, two at least.
        /// </summary>
        public unsafe double ViewWidth
        {
            get { return _viewWidth; }
            set
            {
                if (SetProperty(ref _viewWidth, value))
                {
                    var response = new double[Math.Max(2, (int)value)];
                    // The step spreads the points from the first word to the last. With 100 words
                    // and a width of 11, step = 99 / 10 = 9.9, so rounding picks offsets 0, 10, 20
                    // and so on up to 99. A width below 2 still gives two points.
                    double step = Math.Max(0, (double)_endAddress - _startAddress - 1) / (response.Length - 1);
                    // When the range is empty, the loop body never runs and Response stays all
                    // zeros at the chosen length.
                    for (int i = 0; i < response.Length && _startAddress < _endAddress; i++)
                    {
                        response[i] = Module1.GetValueAt(_mainWindowViewModel.MainDataModel, (int)(_startAddress + Math.Round(i * step)));
                    }
                    Response = response;
                }
            }
        }

        public unsafe void Dispose()
        {
            if (_emphasisFilterDataModel != null)
            {
                // Each channel's text buffer is freed here, before Destroy and before the model's
                // own memory is returned.
                for (EmphasisFilterDataModel.Channel* item = _emphasisFilterDataModel->First; item < _emphasisFilterDataModel->Last; item++)
                {
                    Module1.delete(item->Text.Chars);
                }
                Module1.Destroy(_emphasisFilterDataModel);
                Module1.delete(_emphasisFilterDataModel, (ulong)sizeof(EmphasisFilterDataModel));
                _emphasisFilterDataModel = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
