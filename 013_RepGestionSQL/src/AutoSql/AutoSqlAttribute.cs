using System;
using System.Collections.Concurrent;
using System.CodeDom.Compiler;
using System.Data;
using TemplateObjet.API;

namespace RepGestionSQL.AutoSql
{
	/// <summary>
	/// Attributs commund à la plupart des classes implémentant IAutoSql. Cela masque les manchi
	/// qui permettent de passer la requete XML des classes XXXCan, voire la requete XML sous forme de string
	/// et permet de définir un mapping 1 à 1 entre chaque champ retourné.
	/// 
	/// La définition des champs se fait grâce à la classe Select qui contient les propriétés nécésasires à 
	/// l'affichage dans l'Ewd de l'action de création des requêtes, et qui permet une transformation de type de
	/// donnée
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class AutoSqlAttribute : Attribute
	{
		/// <summary>
		/// Signifie chaque objet doit être unique dans un recordset, soit est la primary key
		/// </summary>
		public bool PK;

		/// <summary>
		/// Nom du champ sql à retourner parfois nécessaire si < nom php du champ >__< Nom du champ Sql >
		/// est utilisé dans le select par exemple
		/// </summary>
		public string Field;

		/// <summary>
		/// Description de la propriété ou du champ en cas de Totals ou de gestion automatique d'affichage
		/// </summary>
		public string Description;

		/// <summary>
		/// Plain flag; nothing in these files reads it, and it does not change how a field is
		/// mapped.
		/// </summary>
		public bool Aggregate;

		/// <summary>
		/// Contient un argument de documentation statique
		/// </summary>
		public string Arg1;

		/// <summary>
		/// Construit un attribut Select, qui lorsqu'appliqué sur un champ ou une propriété d'une classe décrivant
		/// un objet du request renvoyée par XXXCan.qr(…) inclut ce résultat
		/// dans la requete lors de l'appel à qr(…) ou qrs(…) et décrit la façon dont la requete doit être mise en place pour retrouver
		/// la valeur dans le client
		/// </summary>
		/// <param name="sqlField">Nom du champ côté sql, déduit du nom de la propriété ou du champ par défaut</param>

		/// <param name="description">Description du champ, déduit du nom de la propriété ou du champ par défaut</param>

		public AutoSqlAttribute(string sqlField = null, string description = null)
		{
			// Both values stay null when omitted; the comment gives the member name as the
			// default, but the mapper generator never reads Field.
			Field = sqlField;
			Description = description;
		}

	}
}
