/*
 * Declares the enumerations used by the Modbus code: how values are distributed, device transport
 * and state, object kinds, property identifiers, data types, byte orders, formula use and tag
 * addressing. Several members carry Description attributes with display text.
 */
using System;
using System.Text;
using System.ComponentModel;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
	public enum ValueDistributionKind
	{
		EveryUpdate = 0,
		ChangesAndValuePropertyUpdates,
		ChangesOnly
	}


	public enum ModbusDeviceType
	{
		Tcp = 0,
		Rtu,
		Ascii
	}


	public enum ModbusDeviceState
	{
		Uncertain = 0,
		Online,
		Offline
	}


	public enum ModbusObjectType
	{
		/// <summary>
		/// Each Description names the Modbus function codes for its object kind; only coils and
		/// holding registers list a write code (FC05, FC06).
		/// </summary>
		[Description ("Digital input [FC02]")]
		DigitalInput = 0,
		[Description ("Digital output (coil) [FC01, FC05]")]
		DigitalOutputCoil,
		[Description ("Analog input (register) [FC04]")]
		AnalogInputRegister,
		[Description ("Analog output (holding register) [FC03, FC06]")]
		AnalogOutputHoldingRegister
	}


	public enum ModbusPropertyIdentifier
	{
		Value = 0,
		FormulaFactor,
		FormulaOffset,
		CovIncrement,
		ValtabexDeviceOnline,
	}


	public enum ModbusDataType
	{
		[Description ("Bool")]
		Boolean = 0,
		[Description ("Byte")]
		Byte,
		[Description ("Short (2 Byte, CoDeSys INT)")]
		Short,
		[Description ("Ushort (2 Byte, CoDeSys WORD)")]
		Ushort,
		[Description ("Integer (4 Byte)")]
		Integer,
		[Description ("Uinteger (4 Byte, CoDeSys DWORD)")]
		Uinteger,
		[Description ("Long (8 Byte)")]
		Long,
		[Description ("Ulong (8 Byte)")]
		Ulong,
		[Description ("Float (4 Byte, CoDeSys REAL)")]
		Float,
		[Description ("Double (8 Byte, CoDeSys LREAL)")]
		Double,
		String
	}


	public enum DeviceByteOrder
	{
		AB_CD = 0,
		CD_AB,
		BA_DC,
		DC_BA
	}


	/// <summary>
	/// Values 0 to 3 match DeviceByteOrder member for member, so casting between the two enums
	/// keeps the same named order.
	/// </summary>
	public enum ObjectByteOrder
	{
		AB_CD = 0,
		CD_AB,
		BA_DC,
		DC_BA,
		/// <summary>
		/// 99 lies outside the 0 to 3 range of the concrete orders.
		/// </summary>
		UseDeviceSetting = 99
	}


	public enum ValtabexSpecificObjectType
	{
		/// <summary>
		/// Starting at 1000 keeps these values apart from ModbusObjectType, which uses 0 to 3.
		/// </summary>
		Device = 1000,
	}


	public enum CacheItemKind
	{
		Physical = 0,
		ValtabexSpecific
	}


	public enum CodesysDataType { Bool=0, Byte, Word, Dword, Sint, Usint, Int, Uint, Dint, Udint, Real, Lreal, String }


	public enum FormulaUse { None = 0, ReadOnly, WriteOnly, ReadAndWrite}


	/// <summary>
	/// Members are powers of two so they can be combined, e.g. UseDeviceName | UseObjectName = 3;
	/// Default = 0 means no flag is set.
	/// </summary>
	[Flags]
	public enum ModbusTagAddressingSchemes
	{
		Default = 0,
		UseDeviceName = 1,
		UseObjectName = 2,
		UseHyphenatedPropertyName = 4,
		AppendObjectIdentifier = 8
	}

}
