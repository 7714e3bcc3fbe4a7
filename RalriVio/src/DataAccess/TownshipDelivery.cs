/*
 * Loads township delivery fees from the local SQLite database and combines them with the city list
 * into CityDelivery entries that pair a city name with its freight charge, matching city and
 * township on ts_pcode.
 */
using RalriVio.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess {
    public class TownshipDelivery {
        /// <summary>
        /// Get list of Township Delivery data
        /// </summary>
        public static async Task<List<Models.TownshipDelivery>> GetAsync()
        {
            var d = await Globals.Variables.SQLiteConn.Table<Models.TownshipDelivery>().ToListAsync();

            return d;
        }


        /// <summary>
        /// Get an instance of Township Delivery data by ts_pcode 
        /// </summary>
        /// <param name="ts_pcode">ts_pcode</param>
        public static async Task<Models.TownshipDelivery> GetAsync(string ts_pcode)
        {
            var d = await Globals.Variables.SQLiteConn.QueryAsync<Models.TownshipDelivery>("SELECT * FROM TownshipDelivery WHERE ts_pcode=?", ts_pcode);

            // Yields null when no township has this ts_pcode.
            return d?.FirstOrDefault();
        }
       
        public static async Task<List<CityDelivery>> GetCityDeliveryWithChildrenAsync()
        {
            var d = await GetAsync();
            if (d == null)
            {
                return null;
            }


            // Keys the fees by ts_pcode for lookup per city; ToDictionary throws if two rows share
            // a ts_pcode.
            var td_dict = d.ToDictionary((t) => t.ts_pcode, (t) => t);
            var cities = await DataAccess.City.GetAsync();

            var cd = new List<Models.CityDelivery>();

            foreach (var i in cities)
            {
                // Cities with a blank ts_pcode or one with no township row are skipped, so the
                // result can be shorter than the city list. Example: a city with ts_pcode P whose
                // township row has deli_fee 500 yields an entry with ts_name set to the city name
                // and freight_charge 500; a null deli_fee gives 0.
                if (!string.IsNullOrWhiteSpace(i.ts_pcode) && td_dict.ContainsKey(i.ts_pcode))
                {
                    var d1 = new CityDelivery
                    {
                        ts_name = i.name,
                        freight_charge = td_dict[i.ts_pcode]?.deli_fee ?? 0
                    }; 

                    cd.Add(d1);
                }
            }


            
            return cd;
        }

        /// <summary>
        /// Insert list of TownshipDelivery into local database
        /// </summary>
        /// <param name="townshipDeliveries">IEnumerable<TownshipDelivery> townshipDeliveries</param>
        public static async Task InsertAsync(IEnumerable<Models.TownshipDelivery> townshipDeliveries)
        {
            await RalriVio.Globals.Variables.SQLiteConn.InsertAllAsync(townshipDeliveries);

        }


    }
}
