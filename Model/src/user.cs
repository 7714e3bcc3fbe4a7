using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Model
{
    #region table 'user'

    /// <summary>
    /// Starts every permission list empty so a user built in code never carries null lists.
    /// </summary>
    public class user_tbl
    {
        public user_tbl()
        {
            routes=new Guid[]{};
            accounts=new Guid[]{};
            warehouses=new Guid[]{};
            branches=new Guid[]{};
            suppliers=new Guid[]{};
        }

        ///<summary>
        /// *rowid             guid        
        ///</summary>
        [PrimaryKey]
        public virtual Guid rowid { get; set; }

        ///<summary>
        /// userid             string      
        ///</summary>
        [NaturalKey]
        public virtual string userid { get; set; }

        ///<summary>
        /// username           string      
        ///</summary>
        public string username { get; set; }

        ///<summary>
        /// pwd1               string      
        ///</summary>
        public string pwd1 { get; set; }

        ///<summary>
        /// pwd2               string      
        ///</summary>
        public string pwd2 { get; set; }

        ///<summary>
        /// refreshtoken       string 
        ///</summary>
        public string refreshtoken { get; set; }

        ///<summary>
        /// pwdhint            string      
        ///</summary>
        public string pwdhint { get; set; }

        ///<summary>
        /// userlevelid        guid        
        ///</summary>
        [ForeignKey]
        public virtual Guid userlevelid { get; set; }

        ///<summary>
        /// default_accid      guid        
        ///</summary>
        [ForeignKey]
        public Guid? default_accid { get; set; }

        ///<summary>
        /// default_warehouseid           guid 
        ///</summary>
        [ForeignKey]
        public Guid? default_warehouseid { get; set; }

        ///<summary>
        /// default_salepersonid          guid
        ///</summary>
        [ForeignKey]
        public Guid? default_salepersonid { get; set; }

        ///<summary>
        /// counterid          
        ///</summary>
        public string counterid { get; set; }

        ///<summary>
        /// branchid           guid 
        ///</summary>
        [ForeignKey]
        public Guid branchid { get; set; }

        ///<summary>
        /// marketplace_seller bool 
        ///</summary>
        public bool marketplace_seller { get; set; }

        ///<summary>
        /// lock               bool        
        ///</summary>
        public bool @lock { get; set; }

        ///<summary>
        /// dirty              bool        
        ///</summary>
        public bool dirty { get; set; }

        ///<summary>
        /// dirtyat            datetime    
        ///</summary>
        public DateTime dirtyat { get; set; }

        /// <summary>
        /// Not a column; loaded separately from user_level by userlevelid.
        /// </summary>
        [Ignore]
        public virtual user_level userLevel{get;set;}
        /// <summary>
        /// Not columns; each list is stored in its own link table keyed by rowid.
        /// </summary>
        [Ignore]
        public virtual Guid[] routes { get; set; }
        [Ignore]
        public virtual Guid[] accounts { get; set; }
        [Ignore]
        public virtual Guid[] warehouses { get; set; }
        [Ignore]
        public virtual Guid[] branches { get; set; }
        [Ignore]
        public virtual Guid[] suppliers { get; set; }
    }

    /// <summary>
    /// Composite key of user rowid and routeid; a route is granted to a user once.
    /// </summary>
    public class user_tbl_route
    {
        [PrimaryKey]
        [ForeignKey]
        public Guid rowid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public Guid routeid { get; set; }
    }

    /// <summary>
    /// Composite key of user rowid and accountid; full_access is held per grant.
    /// </summary>
    public class user_tbl_account
    {
        [PrimaryKey]
        [ForeignKey]
        public Guid rowid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public Guid accountid { get; set; }
        public bool full_access { get; set; }
    }

    /// <summary>
    /// Composite key lets each warehouse be linked to a user once.
    /// </summary>
    public class user_tbl_warehouse
    {
        [PrimaryKey]
        [ForeignKey]
        public Guid rowid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public Guid warehouseid { get; set; }
    }

    /// <summary>
    /// Composite key lets each branch be linked to a user once.
    /// </summary>
    public class user_tbl_branch
    {
        [PrimaryKey]
        [ForeignKey]
        public Guid rowid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public Guid branchid { get; set; }
    }

    /// <summary>
    /// Composite key lets each supplier be linked to a user once.
    /// </summary>
    public class user_tbl_supplier
    {
        [PrimaryKey]
        [ForeignKey]
        public Guid rowid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public Guid supplierid { get; set; }
    }
    #endregion

    #region table 'user_level'
    /// <summary>
    /// One permission set per user level and form; the composite key forbids duplicates for a pair.
    /// </summary>
    public class user_level_permission
    {

        ///<summary>
        /// *userlevelid  guid        
        ///</summary>
        [PrimaryKey]
        [ParentKey]
        public virtual Guid userlevelid { get; set; }

        ///<summary>
        /// *formid       string      
        ///</summary>
        [PrimaryKey]
        [ForeignKey]
        public virtual string formid { get; set; }

        ///<summary>
        /// allow_to_read boolean     
        ///</summary>
        public bool allow_to_read { get; set; }

        ///<summary>
        /// allow_to_add  boolean 
        ///</summary>
        public bool allow_to_add { get; set; }

        ///<summary>
        /// allow_to_edit boolean 
        ///</summary>
        public bool allow_to_edit { get; set; }

        ///<summary>
        /// allow_to_delete          boolean
        ///</summary>
        public bool allow_to_delete { get; set; }

        ///<summary>
        /// allow_to_unlock          boolean
        ///</summary>
        public bool allow_to_unlock { get; set; }
    }

    public class user_form
    {
        ///<summary>
        /// *formid       string      
        ///</summary>
        [PrimaryKey]
        public virtual string formid { get; set; }

        ///<summary>
        /// formtype      string      
        ///</summary>
        public string formtype { get; set; }

        ///<summary>
        /// formname      string      
        ///</summary>
        public string formname { get; set; }

        ///<summary>
        /// filename      string      
        ///</summary>
        public string filename { get; set; }

        ///<summary>
        /// permission_type int       
        ///</summary>
        public int? permission_type { get; set; }

        ///<summary>
        /// sortvalue     string      
        ///</summary>
        public string sortvalue { get; set; }

        ///<summary>
        /// parentformid  string      
        ///</summary>
        public string parentformid { get; set; }
    }

    /// <summary>
    /// Starts permissions empty so a new level can be saved or read before rows are loaded.
    /// </summary>
    public class user_level : common_field
    {
        public user_level()
        {
            permissions= new user_level_permission[]{};
        }
        ///<summary>
        /// *userlevelid  guid       
        ///</summary>
        [PrimaryKey]
        public Guid userlevelid { get; set; }

        ///<summary>
        /// name          string      
        ///</summary>
        public string name { get; set; }

        ///<summary>
        /// allowedit     bool        
        ///</summary>
        public bool allowedit { get; set; }

        ///<summary>
        /// alloweditduration       int
        ///</summary>
        public int alloweditduration { get; set; }

        ///<summary>
        /// priceid       int?
        ///</summary>
        public int? priceid { get; set; }

        ///<summary>
        /// sale_adjustment         double 
        ///</summary>
        public decimal sale_adjustment { get; set; }

        ///<summary>
        /// sale_printcount         int
        ///</summary>
        public int sale_printcount { get; set; }

        ///<summary>
        /// a_from        double      
        ///</summary>
        public decimal a_from { get; set; }

        ///<summary>
        /// a_to          double      
        ///</summary>
        public decimal a_to { get; set; }

        ///<summary>
        /// fta           bool 
        ///</summary>
        public bool fta { get; set; }

        ///<summary>
        /// allowforeigncurr        bool        
        ///</summary>
        public bool allowforeigncurr { get; set; }

        /// <summary>
        /// Not a column; rows come from user_level_permission with the same userlevelid.
        /// </summary>
        [Ignore]
        public virtual user_level_permission[] permissions {get;set;}
    }

    #endregion

    #region table 'user_device'
    /// <summary>
    /// A device is identified by deviceid alone.
    /// </summary>
    public class user_device
    {

        ///<summary>
        /// *deviceid     string
        ///</summary>
        [PrimaryKey]
        public string deviceid { get; set; }

        ///<summary>
        /// serialno      string
        ///</summary>
        public string serialno { get; set; }

        ///<summary>
        /// activatedate  datetime
        ///</summary>
        public DateTime activatedate { get; set; }

        ///<summary>
        /// active        boolean
        ///</summary>
        public bool active { get; set; }
    }

    #endregion

    #region table 'user_action'
    /// <summary>
    /// Has no key attribute, so repeated rows for the same user and action can be stored.
    /// </summary>
    public class user_action
    {

        ///<summary>
        /// userid        string      
        ///</summary>
        public string userid { get; set; }

        ///<summary>
        /// deviceid      string 
        ///</summary>
        public string deviceid { get; set; }

        ///<summary>
        /// actiontype    string      
        ///</summary>
        public string actiontype { get; set; }

        ///<summary>
        /// actiondate    datetime    
        ///</summary>
        public DateTime actiondate { get; set; }
    }

    #endregion

    /// <summary>
    /// One position sample for a user, identified by rowid and the time at.
    /// </summary>
    public class user_tbl_location
    {
        public Guid rowid { get; set; }
        public DateTime at { get; set; }
        public decimal lat { get; set; }
        public decimal lon { get; set; }
        public decimal speed { get; set; }
    }
    /// <summary>
    /// Adds the user name to a location row.
    /// </summary>
    public class user_last_location : user_tbl_location
    {
        public string username {get;set;}
    }
    public class user_id_name
    {
        public Guid rowid { get; set; }
        public string username { get; set; }
    }
}
