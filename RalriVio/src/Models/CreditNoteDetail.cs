/*
 * Maps credit note lines to SQLite and adds two grouping types for list views: a key of note
 * number, description and total, and a list subclass carrying that key. Each line's item reference
 * is not mapped to the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    /// <summary>
    /// Credit note line, keyed by its own detailno; cnoteid names its header.
    /// </summary>
    public class CreditNoteDetail : Model.credit_note_detail , INotifyPropertyChanged
    {
        public override Guid cnoteid { get => base.cnoteid; set => base.cnoteid = value; }

        [SQLite.PrimaryKeyAttribute]
        public override Guid detailno { get => base.detailno; set => base.detailno = value; }

        [SQLite.Ignore]
        public Item item { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class CreditNoteDetailGroupKey
    {
        public string creditnote_no { get; set; }
        public string description { get; set; }
        public decimal totalamount { get; set; }
    }

    /// <summary>
    /// Is itself a list of details and also has a separate creditNoteDetails sequence; the two are
    /// not linked, so filling one leaves the other as it was.
    /// </summary>
    public class CreditNoteDetailGroupBy : List<CreditNoteDetail>
    {
        public CreditNoteDetailGroupKey groupkey { get; set; }
        public IEnumerable<CreditNoteDetail> creditNoteDetails { get; set; }
    }
}
