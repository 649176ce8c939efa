/*
 * Describes a 3D volume mask: its data, size, offset, row and plane alignment values, an
 * identifier, and the date and time strings of its source study. All of these are fixed at
 * construction and exposed read-only.
 */
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    public class VolumeMask
    {
        /// <summary>
        /// Stores every argument as given, without checks. data is kept as the same IPrimitiveArray
        /// reference, so changes made to it elsewhere show through Data.
        /// </summary>
        public VolumeMask(int ra,
                          int pa,
                          Geom.Size3 size,
                          Geom.Point3 offset,
                          Public.Interfaces.Services.MemoryManager.IPrimitiveArray data,
                          string id,
                          string date,
                          string time)
        {
            this.ra = ra;
            this.pa = pa;

            this.size = size;
            this.offset = offset;

            this.data = data;

            // The id parameter becomes uid, read back through Uid. The constructor takes date
            // before time, and each goes to its matching field.
            this.uid = id;
            this.time = time;
            this.date = date;
        }

        public int RowAlignment
        {
            get { return ra; }
        }

        public int PlaneAlignment
        {
            get { return pa; }
        }

        public Geom.Size3 Size
        {
            get { return this.size; }
        }

        public Geom.Point3 Offset
        {
            get { return this.offset; }
        }

        public Public.Interfaces.Services.MemoryManager.IPrimitiveArray Data
        {
            get { return data; }
        }

        public string Uid
        {
            get { return this.uid; }
        }

        /// <summary>
        /// DICOM time formatted string denoting source data study creation time.
        /// </summary>
        public string Time
        {
            get { return this.time; }
        }

        /// <summary>
        /// DICOM date formatted string denoting source data study creation date.
        /// </summary>
        public string Date
        {
            get { return this.date; }
        }

        private Geom.Size3 size;
        private Geom.Point3 offset;
        private int ra;
        private int pa;
        private Public.Interfaces.Services.MemoryManager.IPrimitiveArray data;
        private string uid;
        private string time;
        private string date;
    }
}
