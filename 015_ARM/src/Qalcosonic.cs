/*
 * Reads one meter through the MBus helper and decodes each reply against a fixed table of
 * byte-sequence identifiers. For each matched identifier the table gives a value type, a scale
 * factor and the database codes. The constructor picks the E1 or E3 scale column from the database
 * subtype name. HandShake must run first because it builds the table that every decoder searches.
 * GetTime refreshes the current-value cache that LoadEnergyParam later writes out. LoadProfileData
 * walks hourly records backwards until it reaches the last stored time, writes them as AddToData
 * calls, and then runs the same walk over daily records.
 */
namespace ARM
{
	/// <summary>
	/// Keeps the identifier table, the decoded current values and the detected meter type as
	/// instance state, so one instance serves one meter, addressed by nCall.
	/// </summary>
	public class Qalcosonic : MeterDevice
	{
		/// <summary>
		/// Selects how GetValue decodes the bytes that follow a matched identifier; each member has
		/// its own case there, and that case fixes how many bytes are consumed.
		/// </summary>
		private enum DataType
		{
			int4 = 1,
			word2,
			word3,
			dt,
			int2,
			float4,
			array6,
			BCD
		}

		/// <summary>
		/// Selects which scale column of ParamDescr is applied; only E3 also limits how far back
		/// ReadDayData reads.
		/// </summary>
		private enum MeterType
		{
			E1 = 1,
			E3 = 3
		}

		/// <summary>
		/// One row of the identifier table; several rows may share a channel or a code when the
		/// meter can report the same quantity under different identifiers.
		/// </summary>
		private struct ParamDescr
		{
			/// <summary>
			/// Used only to choose a conversion in ConvertUnit and to label dump output, not as a
			/// key.
			/// </summary>
			public int channel;

			/// <summary>
			/// Key under which ReadCurrentVal stores the value in HTCurent; 1 marks the timestamp,
			/// -1 means decode and skip, and 0 is kept free as the not-found marker returned by
			/// GetParamByID.
			/// </summary>
			public int instantID;

			/// <summary>
			/// Key for hourly records in LoadProfileData, with the same 1 and -1 meanings as
			/// instantID; LoadParamList treats 0 as not found.
			/// </summary>
			public int hourlyID;

			/// <summary>
			/// Key for daily records in ReadDayData, with the same 1 and -1 meanings.
			/// </summary>
			public int dayID;

			/// <summary>
			/// Exact byte sequence searched for in a reply; GetParamByID needs an equal length and
			/// every byte to match, and the parsers skip this many bytes before decoding.
			/// </summary>
			public byte[] id;

			/// <summary>
			/// Multiplier applied by GetValue when meterType is E1; it is ignored for dt and BCD
			/// values.
			/// </summary>
			public double koef;

			/// <summary>
			/// Multiplier used instead of koef when meterType is E3.
			/// </summary>
			public double koefE3;

			/// <summary>
			/// Decoding rule passed to GetValue, which also fixes how far the read position moves.
			/// </summary>
			public DataType type;

			/// <summary>
			/// Marks a cumulative reading; the profile readers store differences between
			/// consecutive records for these codes instead of the raw value.
			/// </summary>
			public bool isPokaz;
		}

		/// <summary>
		/// Null until InitParams runs from HandShake; the lookup methods fail on a null array, so
		/// no read may come before a successful HandShake.
		/// </summary>
		private ParamDescr[] Params;

		/// <summary>
		/// Created once in the constructor with the slave address parsed from nCall; all reads go
		/// through it.
		/// </summary>
		private readonly MBus mBus;

		/// <summary>
		/// Filled by ReadCurrentVal with instantID keys and read back by GetTime and
		/// LoadEnergyParam, so its contents are only as fresh as the last ReadCurrentVal call.
		/// </summary>
		private readonly System.Collections.Hashtable HTCurent = new System.Collections.Hashtable();

		/// <summary>
		/// Stays E1 unless the constructor finds "E3" in the subtype name.
		/// </summary>
		private MeterType meterType = MeterType.E1;

		/// <summary>
		/// Looks up the subtype name for the device id in the reader's idDevice column and switches
		/// to E3 when that name contains "E3" in any letter case.
		/// </summary>
		public Qalcosonic(System.Data.IDataReader myRead, Connect con)
			: base(myRead, con)
		{
			try
			{
				// Any failure here is swallowed by the empty catch, so a missing row or a database
				// error leaves meterType at E1 instead of stopping construction.
				nametype = ModuleDB.SelectString($"select nametype from sp_usertypeschet where idsubtype = (select idsubtypeschet from t_schet where idschet={long.Parse(((System.Data.IDataRecord)myRead)["idDevice"].ToString())})");
				// The upper-case comparison matches "e3" as well as "E3", for example in a name
				// such as "Model-e3".
				if (nametype.ToUpper().Contains("E3"))
				{
					meterType = MeterType.E3;
				}
			}
			catch
			{
			}
			// byte.Parse only accepts a number from 0 to 255, so an nCall outside that range makes
			// construction throw.
			mBus = new MBus(this)
			{
				Slave = byte.Parse(nCall)
			};
		}

		/// <summary>
		/// Builds the identifier table once; later calls see a non-null Params and return at once,
		/// so repeated handshakes reuse the same array.
		/// </summary>
		private void InitParams()
		{
			if (Params == null)
			{
				// Order matters: GetParamByID and the Array.Find lookups return the first matching
				// row, so a row placed before another with the same id or code hides it.
				Params = new ParamDescr[98]
				{
					new ParamDescr
					{
						// The first three rows are timestamps with all codes set to 1; this is why
						// HTCurent[1] and the profile hashtables' key 1 hold a DateTime.
						channel = 0,
						instantID = 1,
						hourlyID = 1,
						dayID = 1,
						id = new byte[2] { 4, 109 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.dt
					},
					new ParamDescr
					{
						channel = 0,
						instantID = 1,
						hourlyID = 1,
						dayID = 1,
						id = new byte[4] { 196, 134, 3, 109 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.dt
					},
					new ParamDescr
					{
						channel = 0,
						instantID = 1,
						hourlyID = 1,
						dayID = 1,
						id = new byte[3] { 132, 8, 109 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.dt
					},
					new ParamDescr
					{
						channel = 1,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[2] { 52, 109 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.dt
					},
					new ParamDescr
					{
						channel = 2,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[3] { 52, 253, 23 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 2,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 244, 134, 3, 253, 23 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 3,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[2] { 4, 32 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 4,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[2] { 4, 36 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 4,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 196, 134, 3, 36 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 4,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[3] { 132, 8, 36 },
						koef = 0.0,
						koefE3 = 0.0,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 5,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[3] { 4, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 6,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[3] { 4, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 7,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[4] { 4, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 5,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[5] { 196, 134, 3, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 6,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[5] { 196, 134, 3, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 7,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[6] { 196, 134, 3, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 5,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[4] { 132, 8, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 6,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[4] { 132, 8, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 7,
						instantID = 4713,
						hourlyID = 4743,
						dayID = 4773,
						id = new byte[5] { 132, 8, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 8,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[3] { 4, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 9,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[3] { 4, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 10,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[4] { 4, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 8,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[5] { 196, 134, 3, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 9,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[5] { 196, 134, 3, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 10,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[6] { 196, 134, 3, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 8,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[4] { 132, 8, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 9,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[4] { 132, 8, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 10,
						instantID = 4714,
						hourlyID = 4744,
						dayID = 4774,
						id = new byte[5] { 132, 8, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 11,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 16, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 12,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 16, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 13,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 132, 16, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 11,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 150, 3, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 12,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 150, 3, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 13,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[6] { 196, 150, 3, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 11,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 24, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 12,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 24, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 13,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 132, 24, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 14,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 16, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 15,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 16, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 16,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 132, 16, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 14,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 150, 3, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 15,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 150, 3, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 16,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[6] { 196, 150, 3, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 11,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 24, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 12,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 24, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 13,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 132, 24, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 17,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 32, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 18,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 32, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 19,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 132, 32, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 17,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 166, 3, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 18,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 166, 3, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 19,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[6] { 196, 166, 3, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 11,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 40, 134, 59 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 12,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 40, 142, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 13,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 132, 40, 251, 141, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 20,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 32, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 21,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 32, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 22,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 132, 32, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 20,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 166, 3, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 21,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 166, 3, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 22,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[6] { 196, 166, 3, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 11,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 40, 134, 60 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 12,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 40, 142, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 13,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 132, 40, 251, 141, 60 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 23,
						instantID = 4710,
						hourlyID = 4740,
						dayID = 4770,
						id = new byte[2] { 4, 19 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 23,
						instantID = 4710,
						hourlyID = 4740,
						dayID = 4770,
						id = new byte[4] { 196, 134, 3, 19 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 23,
						instantID = 4710,
						hourlyID = 4740,
						dayID = 4770,
						id = new byte[3] { 132, 8, 19 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 24,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[3] { 132, 64, 19 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 25,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 128, 64, 19 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = true
					},
					new ParamDescr
					{
						channel = 26,
						instantID = 4715,
						hourlyID = 4745,
						dayID = 4775,
						id = new byte[2] { 4, 43 },
						koef = 0.001,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = false
					},
					new ParamDescr
					{
						channel = 26,
						instantID = 4715,
						hourlyID = 4745,
						dayID = 4775,
						id = new byte[4] { 197, 134, 3, 46 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.float4,
						isPokaz = false
					},
					new ParamDescr
					{
						channel = 27,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[2] { 4, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4,
						isPokaz = false
					},
					new ParamDescr
					{
						channel = 27,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 197, 134, 3, 62 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.float4,
						isPokaz = false
					},
					new ParamDescr
					{
						channel = 27,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 229, 134, 3, 62 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.float4,
						isPokaz = false
					},
					new ParamDescr
					{
						channel = 27,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 213, 134, 3, 62 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.float4,
						isPokaz = false
					},
					new ParamDescr
					{
						channel = 28,
						instantID = 4701,
						hourlyID = 4731,
						dayID = 4761,
						id = new byte[2] { 2, 89 },
						koef = 0.01,
						koefE3 = 0.01,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 28,
						instantID = 4701,
						hourlyID = 4731,
						dayID = 4761,
						id = new byte[4] { 197, 134, 3, 91 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.float4
					},
					new ParamDescr
					{
						channel = 28,
						instantID = 4701,
						hourlyID = 4731,
						dayID = 4761,
						id = new byte[3] { 133, 8, 91 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.float4
					},
					new ParamDescr
					{
						channel = 29,
						instantID = 4702,
						hourlyID = 4732,
						dayID = 4762,
						id = new byte[2] { 2, 93 },
						koef = 0.01,
						koefE3 = 0.01,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 29,
						instantID = 4702,
						hourlyID = 4732,
						dayID = 4762,
						id = new byte[4] { 197, 134, 3, 95 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.float4
					},
					new ParamDescr
					{
						channel = 29,
						instantID = 4702,
						hourlyID = 4732,
						dayID = 4762,
						id = new byte[3] { 133, 8, 95 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.float4
					},
					new ParamDescr
					{
						channel = 30,
						instantID = 4703,
						hourlyID = 4733,
						dayID = 4763,
						id = new byte[2] { 2, 97 },
						koef = 0.01,
						koefE3 = 0.01,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 30,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 229, 134, 3, 99 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.float4
					},
					new ParamDescr
					{
						channel = 30,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 213, 134, 3, 99 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.float4
					},
					new ParamDescr
					{
						channel = 31,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[2] { 12, 120 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.BCD
					},
					new ParamDescr
					{
						channel = 32,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[5] { 196, 134, 3, 190, 88 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 32,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 132, 8, 190, 88 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 33,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[2] { 2, 127 },
						koef = 1.0,
						koefE3 = 1.0,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 34,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 196, 134, 3, 43 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 35,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 196, 134, 3, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 36,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 194, 134, 3, 89 },
						koef = 1.0,
						koefE3 = 0.01,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 37,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 194, 134, 3, 93 },
						koef = 1.0,
						koefE3 = 0.01,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 38,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 228, 134, 3, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 39,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 212, 134, 3, 59 },
						koef = 1.0,
						koefE3 = 0.001,
						type = DataType.int4
					},
					new ParamDescr
					{
						channel = 40,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 226, 134, 3, 97 },
						koef = 1.0,
						koefE3 = 0.01,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 41,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[4] { 210, 134, 3, 97 },
						koef = 1.0,
						koefE3 = 0.01,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 42,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[3] { 130, 8, 89 },
						koef = 1.0,
						koefE3 = 0.01,
						type = DataType.int2
					},
					new ParamDescr
					{
						channel = 43,
						instantID = -1,
						hourlyID = -1,
						dayID = -1,
						id = new byte[3] { 130, 8, 93 },
						koef = 1.0,
						koefE3 = 0.01,
						type = DataType.int2
					}
				};
			}
		}

		/// <summary>
		/// Linear search returning the first row whose id has the same length and equal bytes; on a
		/// miss it returns a default row with all three codes 0 and a null id, so callers must test
		/// a code before touching id.
		/// </summary>
		private ParamDescr GetParamByID(byte[] buf)
		{
			ParamDescr[] @params = Params;
			for (int i = 0; i < @params.Length; i++)
			{
				ParamDescr result = @params[i];
				// The length test lets the callers try several candidate lengths at one position
				// without a shorter id matching the start of a longer sequence.
				if (result.id.Length != buf.Length)
				{
					continue;
				}
				// The byte loop keeps going after a mismatch, which only costs time; the row
				// counts as a match when no byte differed.
				bool match = true;
				for (int j = 0; j < buf.Length; j++)
				{
					if (result.id[j] != buf[j])
					{
						match = false;
					}
				}
				if (match)
				{
					return result;
				}
			}
			// No table row uses 0 for any code, so 0 can only come from this miss path.
			ParamDescr notFound = default(ParamDescr);
			notFound.instantID = 0;
			notFound.hourlyID = 0;
			notFound.dayID = 0;
			return notFound;
		}

		/// <summary>
		/// Used only to read isPokaz for a code; every row that shares an hourlyID has the same
		/// isPokaz value, so the first match gives the right answer.
		/// </summary>
		private ParamDescr GetParamByHourlyID(int hourlyID)
		{
			return System.Array.Find(Params, (ParamDescr param) => param.hourlyID == hourlyID);
		}

		/// <summary>
		/// Returns the first row with this dayID, or a default row with isPokaz false if there is
		/// none.
		/// </summary>
		private ParamDescr GetParamByDayID(int dayID)
		{
			return System.Array.Find(Params, (ParamDescr param) => param.dayID == dayID);
		}

		/// <summary>
		/// Decodes one value at start and moves start past the bytes it used, so the callers can
		/// read records back to back; every DataType member has a case, and an index past the end
		/// of data throws.
		/// </summary>
		private static object GetValue(DataType type, byte[] data, ref int start, double koef)
		{
			object result = null;
			switch (type)
			{
			case DataType.dt:
			{
				// The low 6 bits give the minute and the low 5 bits of the next two bytes give the
				// hour and day; the upper bits of the third and fourth bytes carry the year.
				int min = data[start] & 0x3F;
				int hour = data[start + 1] & 0x1F;
				int day = data[start + 2] & 0x1F;
				int month = data[start + 3] & 0xF;
				// The fourth byte's high nibble shifted right by one gives the higher year bits,
				// and the third byte's top three bits give the lower ones; for example, a fourth
				// byte of 0x20 and a third byte of 0x40 give 16 + 2 = 18, added to 2000.
				int year = ((data[start + 3] & 0xF0) >> 1) + (data[start + 2] >> 5) + 2000;
				// A field outside its range, such as month 0 or day 0, makes the DateTime
				// constructor throw, and that aborts the whole read through the callers' catch
				// blocks.
				result = new System.DateTime(year, month, day, hour, min, 0);
				start += 4;
				break;
			}
			case DataType.int2:
				// Unsigned 16-bit value in the host byte order, scaled; on a little-endian host
				// the bytes 0xE8 0x03 give 1000, which times 0.01 is 10.0.
				result = (double)(int)System.BitConverter.ToUInt16(data, start) * koef;
				start += 2;
				break;
			case DataType.int4:
				result = (double)System.BitConverter.ToUInt32(data, start) * koef;
				start += 4;
				break;
			case DataType.word2:
				// Signed counterpart of int2, so 0xFF 0xFF gives -1 before scaling.
				result = (double)(int)System.BitConverter.ToInt16(data, start) * koef;
				start += 2;
				break;
			case DataType.word3:
				// Pads the three bytes with a zero high byte, so the result always lies between 0
				// and 16777215 before scaling.
				result = (double)System.BitConverter.ToInt32(new byte[4]
				{
					data[start],
					data[start + 1],
					data[start + 2],
					0
				}, 0) * koef;
				start += 3;
				break;
			case DataType.float4:
				result = (double)System.BitConverter.ToSingle(data, start) * koef;
				start += 4;
				break;
			case DataType.array6:
				// Reads only the first two of six bytes as the value but still skips all six.
				result = (double)(int)System.BitConverter.ToUInt16(data, start) * koef;
				start += 6;
				break;
			case DataType.BCD:
				// Reverses the four bytes before Functions.BCDtoInt and returns its result without
				// applying koef.
				result = Functions.BCDtoInt(new byte[4]
				{
					data[start + 3],
					data[start + 2],
					data[start + 1],
					data[start]
				});
				start += 4;
				break;
			}
			return result;
		}

		/// <summary>
		/// With UseNewChannels on, returns the code unchanged; otherwise it maps 4740 to 2 and 4743
		/// to 1, and any other code gives 0, which the callers treat as "do not write".
		/// </summary>
		private static int CodeToOldCode(int code)
		{
			if (MainVar.UseNewChannels)
			{
				return code;
			}
			// For example, with old channels 4743 becomes 1, while 4744 falls to the default and
			// gives 0.
			switch (code)
			{
			case 4740:
				return 2;
			case 4743:
				return 1;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Fetches the current values and rebuilds HTCurent from them; it throws on a missing reply
		/// or on any identifier not in the table, so a partial cache is never left without an
		/// exception.
		/// </summary>
		private void ReadCurrentVal()
		{
			// The cache is cleared first, so after a failure it holds only what was parsed before
			// the exception.
			HTCurent.Clear();
			// The data request is only sent after this request, carrying the data byte 80, gets a
			// reply whose first byte is 229.
			byte[] answer = mBus.ReadData(104, 115, new byte[1] { 80 }, useFCBbit: false, 1);
			if (answer == null || answer[0] != 229)
			{
				throw new System.Exception("Помилка читання параметрів лічильника!");
			}
			// This second request returns the data; its records are parsed from index 19 up to two
			// bytes before the end.
			answer = mBus.ReadData(16, 123, null, useFCBbit: false, 1);
			if (answer == null)
			{
				throw new System.Exception("Помилка читання параметрів лічильника!");
			}
			// i is moved forward only inside the inner loop, by the id length plus the width
			// GetValue consumes; without a match the exception below ends the loop.
			for (int i = 19; i < answer.Length - 2;)
			{
				ParamDescr param = new ParamDescr
				{
					instantID = 0
				};
				// Tries candidate lengths 6 down to 2 at the same position, so the longest
				// sequence found in the table wins.
				for (int idLength = 6; idLength > 1; idLength--)
				{
					// Skips lengths that would copy past the end of the reply.
					if (i + idLength > answer.Length)
					{
						continue;
					}
					byte[] idBytes = new byte[idLength];
					System.Array.Copy(answer, i, idBytes, 0, idBytes.Length);
					param = GetParamByID(idBytes);
					// 0 means GetParamByID missed; -1 still counts as found, so the value's bytes
					// are skipped even when it is not stored.
					if (param.instantID != 0)
					{
						// Moves i onto the value bytes before decoding.
						i += param.id.Length;
						object val = GetValue(param.type, answer, ref i, (meterType == MeterType.E3) ? param.koefE3 : param.koef);
						// Rows with instantID -1 are decoded only so the read position moves past
						// them.
						if (param.instantID != -1)
						{
							// Hashtable.Add throws if the same instantID has already been stored,
							// for example when two rows sharing 4713 both appear in one reply.
							HTCurent.Add(param.instantID, ConvertUnit(param.channel, param.instantID, val));
						}
						if (useDump)
						{
							WWErrors.ToConsole(param.channel + "(" + param.instantID + ") = " + val, this);
						}
						break;
					}
				}
				// Every candidate length missed at this position, so the layout cannot be followed
				// any further.
				if (param.instantID == 0)
				{
					throw new System.Exception("Помилка читання поточних параметрів лічильника, невідомий параметр!");
				}
			}
		}

		/// <summary>
		/// Applies fixed factors to some codes and returns every other value unchanged; val must be
		/// a boxed double for the converted codes.
		/// </summary>
		public static object ConvertUnit(int channel, int code, object val)
		{
			switch (code)
			{
			// Divides by 1000 and then multiplies; for example, 2000 becomes 2 × 0.85985 = 1.7197.
			case 4715:
			case 4745:
			case 4775:
				return (double)val / 1000.0 * 0.85985;
			// For these codes only channel 5 (×0.85985) and channel 6 (×0.2388459) are converted;
			// channel 7 falls through and is returned unchanged.
			case 4713:
			case 4743:
			case 4773:
				if (channel == 5)
				{
					return (double)val * 0.85985;
				}
				if (channel == 6)
				{
					return (double)val * 0.2388459;
				}
				break;
			}
			return val;
		}

		/// <summary>
		/// Sets handshake to true only when every step succeeds; any failure leaves it false and
		/// throws with the connect-error message.
		/// </summary>
		public override void HandShake(int repeat)
		{
			// Resets the flag first so that an exception in any later step leaves the device
			// marked as not connected.
			handshake = false;
			ClearInputData();
			if (string.IsNullOrEmpty(nCall))
			{
				WWErrors.ToConsole(ARM.Properties.CommonResource.logCallNumNotEnter, this);
				throw new System.Exception(ARM.Properties.CommonResource.logErrorMeterConnect);
			}
			// The meter must reply with 229 as the first byte; a null reply counts as no answer.
			byte[] answer = mBus.ReadData(16, 64, null, useFCBbit: false, 1);
			if (answer == null || answer[0] != 229)
			{
				WWErrors.ToConsole(ARM.Properties.CommonResource.logMeterNotAnswer, this);
				throw new System.Exception(ARM.Properties.CommonResource.logErrorMeterConnect);
			}
			// The table is built here, so every reader that looks up identifiers depends on this
			// call having run.
			InitParams();
			handshake = true;
		}

		/// <summary>
		/// Reads the meter's clock by refreshing the whole current-value cache, which is also the
		/// data LoadEnergyParam later writes.
		/// </summary>
		public override System.DateTime GetTime()
		{
			try
			{
				ReadCurrentVal();
				// Key 1 holds the decoded timestamp; if the reply had none, the plain exception is
				// wrapped with the time-read message.
				if (HTCurent[1] is System.DateTime)
				{
					return (System.DateTime)HTCurent[1];
				}
				throw new System.Exception();
			}
			catch (System.Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, ARM.Properties.CommonResource.cReadTimeError);
			}
		}

		public override void LoadArchiveData()
		{
		}

		/// <summary>
		/// Learns the record layout of a profile reply: it returns the matched rows in reply order
		/// and discards the values, which are decoded only to move the position forward.
		/// </summary>
		private System.Collections.Generic.List<ParamDescr> LoadParamList(byte[] buf)
		{
			System.Collections.Generic.List<ParamDescr> list = new System.Collections.Generic.List<ParamDescr>();
			// The scan matches ReadCurrentVal's, starting at 19 and trying longest ids first, but
			// it tests hourlyID for the not-found 0.
			for (int i = 19; i < buf.Length - 2;)
			{
				ParamDescr item = new ParamDescr
				{
					hourlyID = 0
				};
				for (int idLength = 6; idLength > 1; idLength--)
				{
					if (i + idLength > buf.Length)
					{
						continue;
					}
					byte[] idBytes = new byte[idLength];
					System.Array.Copy(buf, i, idBytes, 0, idBytes.Length);
					item = GetParamByID(idBytes);
					// Rows with hourlyID -1 are kept in the list because their bytes still have to
					// be stepped over when later replies are parsed.
					if (item.hourlyID != 0)
					{
						i += item.id.Length;
						// The value is discarded; the call is there only so that i moves by the
						// right width.
						GetValue(item.type, buf, ref i, (meterType == MeterType.E3) ? item.koefE3 : item.koef);
						list.Add(item);
						break;
					}
				}
				if (item.hourlyID == 0)
				{
					throw new System.Exception("Помилка читання параметрів лічильника, невідомий параметр!");
				}
			}
			return list;
		}

		/// <summary>
		/// Reads hourly records backwards from the newest until it reaches the last stored time,
		/// turns them into AddToData calls in time order, and then reads the daily records.
		/// </summary>
		public override void LoadProfileData()
		{
			try
			{
				// The last stored time for quality parameter 4 sets where the backward walk stops.
				System.DateTime lastDataQualityParam = MeterDevice.GetLastDataQualityParam(IdDevice, PortID, 4);
				WWErrors.ToConsole("Читання погодинного профіля", this);
				WWErrors.ToConsole("Дата останніх даних " + lastDataQualityParam.ToString(MainVar.cDTime), this);
				// Lowering the threshold by an hour means a record from the last stored hour is
				// still collected, so the cumulative readings have a previous value for the first
				// new hour.
				lastDataQualityParam = lastDataQualityParam.AddHours(-1.0);
				System.Collections.Generic.SortedDictionary<System.DateTime, System.Collections.Hashtable> sortedDictionary = new System.Collections.Generic.SortedDictionary<System.DateTime, System.Collections.Hashtable>();
				System.DateTime t = System.DateTime.Now;
				// MaxValue lets the first record pass the t < tPrev test.
				System.DateTime tPrev = System.DateTime.MaxValue;
				// Selects the hourly archive with data bytes 80 and 96; the reply must start with
				// 229.
				byte[] answer = mBus.ReadData(104, 115, new byte[2] { 80, 96 }, useFCBbit: false, 1);
				if (answer == null || answer[0] != 229)
				{
					throw new System.Exception("Помилка читання погодинного профіля!");
				}
				// The layout is learned from the first reply only and then reused for every later
				// reply, which assumes every record has the same identifiers in the same order.
				System.Collections.Generic.List<ParamDescr> list = null;
				while (t > lastDataQualityParam)
				{
					// Within a pass, the first read (i = 0) uses request code 123 and the second
					// uses 91.
					for (int i = 0; i < 2; i++)
					{
						System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
						// A null reply aborts the whole profile read.
						answer = ((i != 0) ? mBus.ReadData(16, 91, null, useFCBbit: false, 1) : mBus.ReadData(16, 123, null, useFCBbit: false, 1));
						if (answer == null)
						{
							throw new System.Exception("Помилка читання погодинного профіля!");
						}
						if (list == null)
						{
							list = LoadParamList(answer);
						}
						// Each row's id length is added and GetValue then adds the value width,
						// which walks the fixed layout without matching ids again.
						int offset = 19;
						foreach (ParamDescr current in list)
						{
							offset += current.id.Length;
							object obj = ConvertUnit(current.channel, current.hourlyID, GetValue(current.type, answer, ref offset, (meterType == MeterType.E3) ? current.koefE3 : current.koef));
							// Every decoded DateTime is moved forward one minute; for example,
							// 13:59 becomes 14:00.
							if (obj is System.DateTime)
							{
								System.DateTime dateTime = (System.DateTime)obj;
								obj = dateTime.AddMinutes(1.0);
							}
							// When several rows share an hourlyID, the first one in the reply
							// wins, and -1 rows are not stored.
							if (!hashtable.Contains(current.hourlyID) && current.hourlyID != -1)
							{
								hashtable.Add(current.hourlyID, obj);
							}
							if (useDump)
							{
								WWErrors.ToConsole(current.channel + "(" + current.hourlyID + ") = " + obj, this);
							}
						}
						// The record must contain a row with hourlyID 1; otherwise unboxing the
						// null entry throws.
						t = (System.DateTime)hashtable[1];
						// Only records older than the previous one and newer than the threshold
						// are kept, so keys strictly decrease and SortedDictionary.Add cannot see
						// a duplicate.
						if (t > lastDataQualityParam && t < tPrev)
						{
							sortedDictionary.Add(t, hashtable);
						}
						if (useDump)
						{
							WWErrors.ToConsole("Прочитаний інтервал - " + t.ToString(MainVar.cDTime), this);
						}
						// The walk stops when the time no longer moves back or reaches the
						// threshold; setting t to Now then makes the outer test t > tPrev true
						// once tPrev holds a read record time.
						if (t >= tPrev || t <= lastDataQualityParam)
						{
							t = System.DateTime.Now;
							break;
						}
						tPrev = t;
					}
					// Leaves the outer loop after a stop; if no stop happened, both reads moved
					// back in time and another pass follows.
					if (t > tPrev)
					{
						break;
					}
				}
				// prevReadings holds, for each cumulative code, the reading of the previous record
				// in time order.
				System.Collections.Generic.List<string> queries = new System.Collections.Generic.List<string>();
				System.Collections.Hashtable prevReadings = new System.Collections.Hashtable();
				foreach (System.DateTime key in sortedDictionary.Keys)
				{
					System.Collections.Hashtable readings = sortedDictionary[key];
					// Drops minutes, so a record at 14:05 is filed under 14:00.
					System.DateTime d = new System.DateTime(key.Year, key.Month, key.Day, key.Hour, 0, 0);
					foreach (int code in readings.Keys)
					{
						// Key 1 is the record timestamp, not a value to store.
						if (code == 1)
						{
							continue;
						}
						// Only isPokaz is read from this row; an unknown code gives a default row,
						// which counts as not cumulative.
						ParamDescr paramByHourlyID = GetParamByHourlyID(code);
						double value = double.Parse(readings[code].ToString());
						// Cumulative codes store the rise since the previous record, stamped one
						// hour before this record; for example, 150.2 at 13:00 and 151.0 at 14:00
						// give 0.8 at 13:00.
						if (paramByHourlyID.isPokaz)
						{
							// The earliest record of each code has no predecessor, so it only
							// seeds prevReadings; a gap in the records makes the difference cover
							// the whole gap.
							if (prevReadings.ContainsKey(code))
							{
								double consumption = value - double.Parse(prevReadings[code].ToString());
								queries.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + d.AddHours(-1.0).ToString(MainVar.cDTime) + "', " + consumption.ToString("F5") + ", 1, 1, " + code + ", 7, 0, 255, 100, 0"));
								// The old entry has to be removed because Hashtable.Add below
								// throws on a key that is already present.
								prevReadings.Remove(code);
							}
							// With old channels only codes 4740 and 4743 are written raw, tagged
							// with the interval number.
							if (!MainVar.UseNewChannels)
							{
								int oldCode = CodeToOldCode(code);
								// Counts intervals from midnight starting at 1; with meterInterval
								// 60 the 13:00 record gives 13 × 60 / 60 + 1 = 14, and a
								// meterInterval of 0 throws.
								int interval = (d.Hour * 60 + d.Minute) / meterInterval + 1;
								if (oldCode != 0)
								{
									queries.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + d.ToString(MainVar.cDTime) + "'," + value.ToString("F5") + ", 1, 1, " + oldCode + ", 30, 0, 255, 100, " + interval));
								}
							}
							// At an exact midnight with readAu set, the raw reading is also
							// written; with new channels CodeToOldCode returns the code itself, so
							// every cumulative code is written.
							if (d == d.Date && readAu)
							{
								int oldCode = CodeToOldCode(code);
								if (oldCode != 0)
								{
									queries.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + d.ToString(MainVar.cDTime) + "'," + value.ToString("F5") + ", 1, 1, " + oldCode + ", 8, 0, 255, 100, 0"));
									GetAuOK = true;
								}
							}
							// Becomes the base for the next record's difference.
							prevReadings.Add(code, value);
							continue;
						}
						// Non-cumulative values are written as they are, stamped one hour before
						// the record.
						System.DateTime hourStart = d.AddHours(-1.0);
						queries.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + hourStart.ToString(MainVar.cDTime) + "', " + value.ToString("F5") + ", 1, 1, " + code + ", 7, 0, 255, 100, 0"));
					}
				}
				queryResult = queries.ToArray();
				ExecSqls();
				// All four flags are true only when the hourly pass produced at least one query;
				// daily queries are not counted.
				NeedCalcGRP = (NeedCalcGR = (GetGrOK = (GetGrPOK = queries.Count > 0)));
				// The daily read runs only after the hourly data has been saved; an exception in
				// it passes through this method's catch.
				ReadDayData();
			}
			catch (System.Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, "Помилка читання погодинного профіля!");
			}
		}

		/// <summary>
		/// Same backward walk and differencing as the hourly profile, but over daily records keyed
		/// by dayID, with day-sized offsets and the full record time kept.
		/// </summary>
		private void ReadDayData()
		{
			try
			{
				System.DateTime lastDataQualityParam = MeterDevice.GetLastDataQualityParam(IdDevice, PortID, 5);
				// Stops when the last daily data is stamped exactly at today's midnight.
				if (lastDataQualityParam == System.DateTime.Today)
				{
					return;
				}
				// E3 meters read at most about two weeks back; for example, data 20 days old is
				// more than 15, so the start becomes today minus 14, and the step below lowers the
				// threshold to today minus 15.
				if (meterType == MeterType.E3 && (System.DateTime.Today - lastDataQualityParam).TotalDays > 15.0)
				{
					lastDataQualityParam = System.DateTime.Today.AddDays(-14.0);
				}
				WWErrors.ToConsole("Читання подобового профіля", this);
				WWErrors.ToConsole("Дата останніх даних " + lastDataQualityParam.ToString(MainVar.cDTime), this);
				// Lowered by one day so the last stored day can serve as the base for the first
				// difference.
				lastDataQualityParam = lastDataQualityParam.AddDays(-1.0);
				System.Collections.Generic.SortedDictionary<System.DateTime, System.Collections.Hashtable> sortedDictionary = new System.Collections.Generic.SortedDictionary<System.DateTime, System.Collections.Hashtable>();
				System.DateTime t = System.DateTime.Now;
				// Starting at Now, not MaxValue, means the first record must also be older than
				// the moment the read began.
				System.DateTime tPrev = System.DateTime.Now;
				// Selects the daily archive with data bytes 80 and 48; the reply must start with
				// 229.
				byte[] answer = mBus.ReadData(104, 115, new byte[2] { 80, 48 }, useFCBbit: false, 1);
				if (answer == null || answer[0] != 229)
				{
					throw new System.Exception("Помилка читання подобових даних!");
				}
				System.Collections.Generic.List<ParamDescr> list = null;
				while (t > lastDataQualityParam)
				{
					for (int i = 0; i < 2; i++)
					{
						System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
						answer = ((i != 0) ? mBus.ReadData(16, 91, null, useFCBbit: false, 1) : mBus.ReadData(16, 123, null, useFCBbit: false, 1));
						if (answer == null)
						{
							throw new System.Exception("Помилка читання подобових даних!");
						}
						if (list == null)
						{
							list = LoadParamList(answer);
						}
						int offset = 19;
						foreach (ParamDescr current in list)
						{
							offset += current.id.Length;
							object obj = ConvertUnit(current.channel, current.dayID, GetValue(current.type, answer, ref offset, (meterType == MeterType.E3) ? current.koefE3 : current.koef));
							if (obj is System.DateTime)
							{
								obj = ((System.DateTime)obj).AddMinutes(1.0);
							}
							if (!hashtable.Contains(current.dayID) && current.dayID != -1)
							{
								hashtable.Add(current.dayID, obj);
							}
							if (useDump)
							{
								// Prints the stored value for the code, which is the first value
								// read for it and not always the row just decoded.
								WWErrors.ToConsole(current.channel + "(" + current.dayID + ") = " + hashtable[current.dayID], this);
							}
						}
						t = (System.DateTime)hashtable[1];
						if (t > lastDataQualityParam && t < tPrev)
						{
							sortedDictionary.Add(t, hashtable);
						}
						if (useDump)
						{
							WWErrors.ToConsole("Прочитаний інтервал - " + t.ToString(MainVar.cDTime), this);
						}
						// The same stop rule as the hourly walk, which keeps the dictionary keys
						// unique.
						if (t >= tPrev || t <= lastDataQualityParam)
						{
							t = System.DateTime.Now;
							break;
						}
						tPrev = t;
					}
					if (t > tPrev)
					{
						break;
					}
				}
				System.Collections.Generic.List<string> queries = new System.Collections.Generic.List<string>();
				System.Collections.Hashtable prevReadings = new System.Collections.Hashtable();
				foreach (System.DateTime key in sortedDictionary.Keys)
				{
					System.Collections.Hashtable readings = sortedDictionary[key];
					// Unlike the hourly pass, the full time is kept, including the added minute.
					System.DateTime d = new System.DateTime(key.Year, key.Month, key.Day, key.Hour, key.Minute, key.Second);
					foreach (int code in readings.Keys)
					{
						if (code == 1)
						{
							continue;
						}
						// As in the hourly pass, only isPokaz and hourlyID are used from this row.
						ParamDescr paramByDayID = GetParamByDayID(code);
						double value = double.Parse(readings[code].ToString());
						if (paramByDayID.isPokaz)
						{
							if (prevReadings.ContainsKey(code))
							{
								double consumption = value - double.Parse(prevReadings[code].ToString());
								// The daily rise is stamped one day before the later record.
								queries.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + d.AddDays(-1.0).ToString(MainVar.cDTime) + "', " + consumption.ToString("F5") + ", 1, 1, " + code + ", 7, 0, 255, 100, 0"));
								prevReadings.Remove(code);
							}
							if (readAu)
							{
								// The old code comes from the row's hourlyID, so with old channels
								// 4773 maps through 4743 to 1; there is no midnight check here.
								int oldCode = CodeToOldCode(paramByDayID.hourlyID);
								if (oldCode != 0)
								{
									queries.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + d.ToString(MainVar.cDTime) + "'," + value.ToString("F5") + ", 1, 1, " + oldCode + ", 8, 0, 255, 100, 0"));
									GetAuOK = true;
								}
							}
							prevReadings.Add(code, value);
							continue;
						}
						// Non-cumulative daily values are stamped one day back.
						System.DateTime dateTime = d.AddDays(-1.0);
						queries.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dateTime.ToString(MainVar.cDTime) + "', " + value.ToString("F5") + ", 1, 1, " + code + ", 7, 0, 255, 100, 0"));
					}
				}
				queryResult = queries.ToArray();
				ExecSqls();
			}
			catch (System.Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, "Помилка при читанні подобових даних!");
			}
		}

		/// <summary>
		/// Writes the values cached by the last ReadCurrentVal, stamped with the cached meter time;
		/// it reads nothing from the meter itself.
		/// </summary>
		public override void LoadEnergyParam()
		{
			WWErrors.ToConsole("Читання параметрів з лічильника", this);
			try
			{
				// Needs a prior GetTime or ReadCurrentVal; with an empty cache, unboxing the
				// missing key 1 throws and the error is wrapped below.
				System.DateTime d = (System.DateTime)HTCurent[1];
				// Sized for every key except the timestamp, so it relies on key 1 being present
				// exactly once, which the Hashtable keys guarantee.
				queryResult = new string[HTCurent.Count - 1];
				int index = 0;
				// Hashtable order is not fixed, so the queries come out in no particular order.
				foreach (int key in HTCurent.Keys)
				{
					if (key != 1)
					{
						double value = double.Parse(HTCurent[key].ToString());
						queryResult[index++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + d.ToString(MainVar.cDTime) + "', " + value.ToString("F5") + ", 1, 1, " + key + ", 7, 0, 255, 100, 0");
					}
				}
				ExecSqls();
			}
			catch (System.Exception ex)
			{
				string cleanInputMessage = "Помилка читання параметрів!";
				throw WWErrors.CatchException(ex, true, true, cleanInputMessage);
			}
		}

		public override void LoadLogEventData()
		{
		}
	}
}
