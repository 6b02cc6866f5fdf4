/*
 * Read-only contact data: name, first name, three address lines, postal code, city, country,
 * province, three phone numbers, fax and two e-mail addresses. It also carries the contact's
 * quarantine state and a `MagicNumber` reference.
 */
namespace norteRo.Metier.BaseSetup
{
    public interface IContact
    {
          string Nom { get; }        
          string Prenom { get; }    
          string Adresse1 { get; }    
          string Adresse2 { get; }
          string Adresse3 { get; }
          string Code_Postal { get;}
          string Ville { get; }
          string Pays { get; }
          string Province { get; }
          string Tel1 { get; }
          string Tel2 { get; }
          string Tel3 { get; }
          string Fax { get; }
          string Mail1 { get; }
          string Mail2 { get; }
          RepCommon.TypeQuarantaine Quarantaine{ get; }
          RepGestionBase.Replication.MagicNumber MagicRef { get; }
    }
}
