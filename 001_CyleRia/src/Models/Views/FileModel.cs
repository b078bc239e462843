/*
 * Describes one downloadable file and how many of its bytes have been read.
 */
using System;

namespace CyleRia.Models.Views
{
    public class FileModel
    {
        public string Name { get; set; }

        public Uri Uri { get; set; }

        public long TotalDataLength { get; set; }

        public long ReadDataLength { get; set; }

        public bool Downloded { get; set; }
    }
}
