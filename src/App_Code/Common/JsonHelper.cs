/*
 * Converts objects to and from JSON text with DataContractJsonSerializer over in-memory streams.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Json;

namespace DalnoRen.Common
{
    public class JsonHelper
    {
        /// <summary>
        /// 将对象转换成Json字符串格式
        /// </summary>
        public static string ToJsonData(object obj)
        {
            // The serializer is built from the object's runtime type, so obj must not be null.
            DataContractJsonSerializer json = new DataContractJsonSerializer(obj.GetType());
            string szJson = string.Empty;
            using (var mem = new MemoryStream())
            {
                json.WriteObject(mem, obj);
                // Writing leaves the stream at its end; rewinding to 0 lets the reader see the
                // written JSON.
                mem.Position = 0;
                using (var reader = new StreamReader(mem))
                {
                    szJson = reader.ReadToEnd();
                }
            }
            return szJson;
        }

        /// <summary>
        /// 将Json字符串格式转换为对象
        /// </summary>
        public static T JsonToObj<T>(object json)
        {
            T entity = default(T);
            
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
            // Any input is turned into text with Convert.ToString and passed as UTF-8 bytes to the
            // serializer, which builds an instance of T.
            using (var mem = new MemoryStream(Encoding.UTF8.GetBytes(Convert.ToString(json))))
            {
                entity = (T)jsonSerializer.ReadObject(mem);
            }
            return entity;
        }
    }
}
