/*
 * View model for one class item that adds bindable notes, favorite and selection state to
 * BaseContentModel, plus media, download and category details. Only Notes, IsFavorite and
 * IsSelected raise change notifications; the rest are plain properties filled in by whoever builds
 * the model.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Prism.Mvvm;
using CyleRia.Extensions;
using CyleRia.Models.Enums;

namespace CyleRia.Models.Views
{
    public class ClassModel : BaseContentModel
    {
        bool _isFavorite;

        string _notes;

        bool _isSelected;

        public string Notes { get { return _notes; } set { SetProperty(ref _notes, value); } }

        public bool IsFavorite { get { return _isFavorite; } set { SetProperty(ref _isFavorite, value); } }

        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }

        /// <summary>
        /// IsAudio and Opacity are recomputed from MediaType on every read, so audio items render
        /// at 0.5 and all other media at 1.0.
        /// </summary>
        public bool IsAudio => MediaType == MediaTypeEnum.Audio;

        public double Opacity => (IsAudio) ? 0.5 : 1.0;

        public string Level { get; set; }

        public string Intensity { get; set; }

        public string MainCategory { get; set; }

        public MediaTypeEnum MediaType { get; set; }

        public bool IsEnabled { get; set; }

        public string DownloadUrl { get; set; }

        public string PreviewStreamURL { get; set; }

        public string Props { get; set; }

        public string StreamUrl { get; set; }

        public string SupportingMediaUrl { get; set; }

        public string Size { get; set; }

        public TimeSpan Duration { get; set; }

        public List<ClassCategory> ClassCatetories { get; set; }

        public ObservableRangeCollection<BaseContentModel> RelatedItems { get; set; }

        public DownloadStateEnum DownloadState { get; set; }
    }
}
