/*
 * Nested private classes of ApiClient3 that give the JSON shapes of requests and responses. Each
 * property's JSON key is fixed by a JsonProperty attribute, so Newtonsoft.Json reads and writes
 * that exact key. Request classes have public setters and are filled field by field. VehicleRecord
 * and VehicleDetails are get-only and get their values in their constructors from a VehicleInfo.
 */
using Newtonsoft.Json;

internal partial class ApiClient3
{
	/// <summary>
	/// Unlike LoginRequest and AccountCredentials, which carry only Email and Password, this body
	/// also sends a FullName.
	/// </summary>
	private class ItemBody
	{
		[JsonProperty("FullName")]
		public string FullName { get; set; }
		[JsonProperty("Email")]
		public string Email { get; set; }
		[JsonProperty("Password")]
		public string Password { get; set; }
	}

	private class LoginRequest
	{
		[JsonProperty("Email")]
		public string Email { get; set; }
		[JsonProperty("Password")]
		public string Password { get; set; }
	}

	private class AccountCredentials
	{
		[JsonProperty("Email")]
		public string Email { get; set; }
		[JsonProperty("Password")]
		public string Password { get; set; }
	}

	/// <summary>
	/// StatusCode is a plain int, so it stays 0 when a JSON reply omits it.
	/// </summary>
	private class ErrorResponse
	{
		[JsonProperty("Error")]
		public string Error { get; set; }
		[JsonProperty("Message")]
		public string Message { get; set; }
		[JsonProperty("Description")]
		public string Description { get; set; }
		[JsonProperty("StatusCode")]
		public int StatusCode { get; set; }
	}

	private class AuthTokenResponse
	{
		[JsonProperty("BearerToken")]
		public string BearerToken { get; set; }
	}

	/// <summary>
	/// Holds only a VehicleId; by Newtonsoft's default, other keys in a reply are ignored when
	/// reading into this class.
	/// </summary>
	private class ValueResponse
	{
		[JsonProperty("VehicleId")]
		public int VehicleId { get; set; }
	}

	private class ChangePasswordRequest
	{
		[JsonProperty("Email")]
		public string Email { get; set; }
		[JsonProperty("Password")]
		public string Password { get; set; }
		[JsonProperty("NewPassword")]
		public string NewPassword { get; set; }
	}
	/// <summary>
	/// Differs from ChangePasswordRequest by sending a ResetCode in place of the current Password.
	/// </summary>
	private class ResetPasswordRequest
	{
		[JsonProperty("Email")]
		public string Email { get; set; }
		[JsonProperty("ResetCode")]
		public string ResetCode { get; set; }
		[JsonProperty("NewPassword")]
		public string NewPassword { get; set; }
	}

	private class VehicleRecord
	{
		[JsonProperty("TunerId")]
		public int TunerId { get; }
		[JsonProperty("Vin")]
		public string Vin { get; }
		[JsonProperty("Make")]
		public string Make { get; }
		[JsonProperty("Model")]
		public string Model { get; }
		/// <summary>
		/// With NullValueHandling.Ignore, a null Year writes no "Year" key at all rather than
		/// "Year": null. Properties without this setting, such as Vin or Ecus, are written as null.
		/// </summary>
		[JsonProperty("Year", NullValueHandling = NullValueHandling.Ignore)]
		public int? Year { get; }
		[JsonProperty("FuelType", NullValueHandling = NullValueHandling.Ignore)]
		public string FuelType { get; }
		[JsonProperty("Transmission", NullValueHandling = NullValueHandling.Ignore)]
		public string Transmission { get; }
		[JsonProperty("WheelDrive", NullValueHandling = NullValueHandling.Ignore)]
		public string WheelDrive { get; }
		[JsonProperty("Region", NullValueHandling = NullValueHandling.Ignore)]
		public string Region { get; }
		[JsonProperty("EngineDisplacement", NullValueHandling = NullValueHandling.Ignore)]
		public int? EngineDisplacement { get; }
		[JsonProperty("Ecus")]
		public EcuInfo[] Ecus { get; }
		/// <summary>
		/// TunerId comes from the int argument. The other ten properties are copied one by one from
		/// data1, so a property added to the class also needs a line here.
		/// </summary>
		public VehicleRecord(int data, EvbeFen.WebApi.EvbeFenCloud.VehicleInfo data1)
		{
			TunerId = data;
			Vin = data1.Vin;
			Make = data1.Make;
			Model = data1.Model;
			Year = data1.Year;
			FuelType = data1.FuelType;
			Transmission = data1.Transmission;
			WheelDrive = data1.WheelDrive;
			Region = data1.Region;
			EngineDisplacement = data1.EngineDisplacement;
			Ecus = data1.Ecus;
		}
	}

	/// <summary>
	/// Same JSON shape and null handling as VehicleRecord, without TunerId.
	/// </summary>
	private class VehicleDetails
	{
		[JsonProperty("Vin")]
		public string Vin { get; }
		[JsonProperty("Make")]
		public string Make { get; }
		[JsonProperty("Model")]
		public string Model { get; }
		[JsonProperty("Year", NullValueHandling = NullValueHandling.Ignore)]
		public int? Year { get; }
		[JsonProperty("FuelType", NullValueHandling = NullValueHandling.Ignore)]
		public string FuelType { get; }
		[JsonProperty("Transmission", NullValueHandling = NullValueHandling.Ignore)]
		public string Transmission { get; }
		[JsonProperty("WheelDrive", NullValueHandling = NullValueHandling.Ignore)]
		public string WheelDrive { get; }
		[JsonProperty("Region", NullValueHandling = NullValueHandling.Ignore)]
		public string Region { get; }
		[JsonProperty("EngineDisplacement", NullValueHandling = NullValueHandling.Ignore)]
		public int? EngineDisplacement { get; }
		[JsonProperty("Ecus")]
		public EcuInfo[] Ecus { get; }
		
		/// <summary>
		/// Copies the same ten values as VehicleRecord's constructor. A change to one list has to
		/// be repeated in the other for the two bodies to stay alike.
		/// </summary>
		public VehicleDetails (EvbeFen.WebApi.EvbeFenCloud.VehicleInfo data)
		{
			Vin = data.Vin;
			Make = data.Make;
			Model = data.Model;
			Year = data.Year;
			FuelType = data.FuelType;
			Transmission = data.Transmission;
			WheelDrive = data.WheelDrive;
			Region = data.Region;
			EngineDisplacement = data.EngineDisplacement;
			Ecus = data.Ecus;
		}
	}
	/// <summary>
	/// Declares no members, so serializing it writes an empty JSON object.
	/// </summary>
	private class ApiResponse
	{
	}
}
