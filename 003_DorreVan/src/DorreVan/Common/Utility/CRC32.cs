/*
 * Computes the standard CRC-32 of a stream, a file or a byte array. It uses the reflected
 * polynomial 0xEDB88320 with an all-ones initial value and final XOR, through a 256-entry lookup
 * table built once in the constructor. Each overload seeds the register, feeds every byte through
 * CalcCrc32 and returns the complemented result widened to long, so the result is never negative.
 * For example, the ASCII bytes "123456789" give 0xCBF43926.
 */
using System;
using DorreVan.Common.Utility.Logging;
using System.IO;
using System.Security;

namespace DorreVan.Common.Utility
{    
    public class CRC32
    {
        protected UInt32[] tableCRC32_;

        public CRC32()
	    {
		    UInt32 crc32;
		    UInt32 dwPolynomial = 0xEDB88320;

		    tableCRC32_ = new UInt32[256];
		    // Entry i is the register after shifting byte i through eight rounds, XORing in the
		    // polynomial whenever the bit shifted out is 1.
		    for(int i = 0; i < 256; i++)
		    {
			    crc32 = (UInt32)i;
			    for(int j = 8; j > 0; j--)
			    {
				    if ((crc32 & 1) == 1)
				    {
					    crc32 = (crc32 >> 1) ^ dwPolynomial;
				    }
				    else
				    {
					    crc32 >>= 1;
				    }
			    }
			    tableCRC32_[i] = crc32;
		    }
	    }

        public long getCRC32(System.IO.BufferedStream _obj_buff_stream)
        {
            int read_result_ = 0;
		    UInt32 crc32_value_ = 0xFFFFFFFF;		        

            while((read_result_ = _obj_buff_stream.ReadByte()) != -1)
            {
			    CalcCrc32((byte)read_result_, ref crc32_value_);
            }

		    return ((long)((crc32_value_=~crc32_value_)));
        }

        public long getCRC32(string _str_file)
        {
		    UInt32 crc32_value_ = 0xFFFFFFFF;

            _str_file = Environment.ExpandEnvironmentVariables( _str_file );
            System.IO.FileStream _obj_file_stream_ = null;

            try
            {
                _obj_file_stream_ = new System.IO.FileStream(_str_file, FileMode.Open,FileAccess.Read,FileShare.Read);
                System.IO.BufferedStream obj_buff_stream_ = new System.IO.BufferedStream(_obj_file_stream_);
			    obj_buff_stream_.Seek(0,SeekOrigin.Begin);

                int read_result_ = 0;
                while((read_result_ = obj_buff_stream_.ReadByte()) != -1)
                {
				    CalcCrc32((byte)read_result_, ref crc32_value_);
                }
            }
            catch(Exception _obj_except)
            {  
                // When Log.HandleException does not ask for a rethrow, the method goes on to
                // return the checksum of whatever bytes were read before the failure.
                bool rethrow = DorreVan.Common.Utility.Logging.Log.HandleException(_obj_except,System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                if(rethrow) throw;
            }
            finally
            {
                if(_obj_file_stream_ != null) _obj_file_stream_.Close();
            }

		    return ((long)((crc32_value_=~crc32_value_)));
        }

	    public long getCRC32(byte[] _buffer)
	    {
		    UInt32 crc32_value_ = 0xFFFFFFFF;

		    for(int i=0;i<_buffer.Length;i++)
		    {
			    CalcCrc32(_buffer[i],ref crc32_value_);
		    }
		    return ((long)((crc32_value_=~crc32_value_)));
	    }

        private void CalcCrc32(byte _byte_buff, ref UInt32 _crc32_value)
	    {
		    // & binds tighter than ^, so the index is the input byte XOR the low byte of the
		    // register, which always falls in 0..255.
		    _crc32_value = (_crc32_value >> 8) ^ tableCRC32_[_byte_buff ^ _crc32_value & 0xff];
	    }
    }
}
