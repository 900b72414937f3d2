/*
 * Adds a place's identity, text, country, category, contributor, check-ins, photo count, revision
 * and distance strings to ILocation's coordinates. The only writable members beyond ILocation's
 * setters are PlaceCategory, AppliedCorrections and SetPropertyValue. Values are read and written
 * per PropertyDef through a pair of methods.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace zalraRen.Core
{
	/// <summary>
	/// What server places (Place) and places made on this device (LocalPlace) have in common.
	/// </summary>
	public interface IPlace : ILocation
	{
		Guid Guid { get; }
		int ClientId { get; }
		int ServerModelId { get; }
		bool IsLocal { get; }
		string Name { get; }
		string Description { get; }
		DateTime DateVerified { get; }
		bool Deleted { get; }
		Country Country { get; }
		PlaceCategory PlaceCategory { get; set; }
		Blog ContributedBy { get; }
		List<LocalCheckIn> LocalCheckIns { get; }
		List<ICheckIn> CheckIns { get; }
		string LocationString { get; }
		double DistanceFromCurrentLocation { get; }
		string DistanceFromCurrentLocationString { get; }
		string DistanceAndBearingFromCurrentLocationString { get; }
		string IdString { get; }
		bool AppliedCorrections { get; set; }
		int PhotoCount { get; }
		int Revision { get; }
		/// <summary>
		/// Values travel as Json.NET JValue, so one pair of methods serves every PropertyDef,
		/// whether its value is a string, a number, a bool or null.
		/// </summary>
		JValue GetPropertyValue(PropertyDef propDef);
		void SetPropertyValue(PropertyDef propDef, JValue value);
	}
}
