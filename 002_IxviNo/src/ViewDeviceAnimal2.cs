/*
 * Wraps a joined device-animal view row for a grid and carries the static sync logic between a
 * device and the database. ToRow and ToSort feed grid display and sorting from the same Entity,
 * and StateStr turns the State2 flags into a label. Check takes one animal object sent by a
 * device, resolves or creates its shed, type and animal record, then updates or creates the device
 * binding. Download builds the reverse payload from the device's State 0 rows. Rows that Download
 * sends without an id, and the new bindings from ToBinding, carry DeviceAnimalId 0, which is the
 * case Check matches by Pid or Eid.
 */
using Newtonsoft.Json.Linq;
using NHibernate.Criterion;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;

namespace IxviNo
{
	public class ViewDeviceAnimal2 : IViewEntity
	{
		public int Id { get; set; }

		internal System.Windows.Forms.DataGridViewRow Row
		{
			get;
			set;
		}

		public ViewDeviceAnimalEntity2 Entity
		{
			get;
			set;
		}

		/// <summary>
		/// Null, 0 and 1 each map to a fixed label. Any other value is read as flags: bit 2 and bit
		/// 4 each append a text with no separator, so State2 = 6 yields both texts joined. If
		/// neither bit is set, e.g. State2 = 0x20 or 8, the label falls back to the numeric
		/// Entity.State.
		/// </summary>
		private string StateStr
		{
			get
			{
				if (!this.Entity.State2.HasValue)
				{
					return "未选中";
				}
				if (this.Entity.State2 == 0)
				{
					return "已选中";
				}
				if (this.Entity.State2 == 1)
				{
					return "新增加";
				}
				// Starts null so that a value with neither bit set can be detected below; string
				// += treats the null start as empty.
				string state = null;
				if ((this.Entity.State2.GetValueOrDefault() & 2) != 0)
				{
					state += "Pid和Eid不匹配";
				}
				if ((this.Entity.State2.GetValueOrDefault() & 4) != 0)
				{
					state += "可视编号不一致";
				}
				if (state != null)
				{
					return state;
				}
				return this.Entity.State.ToString();
			}
		}

		/// <summary>
		/// The index i is ignored. The nine returned values are in grid column order, with Id first
		/// and Notes last, matching the indexes ToSort uses.
		/// </summary>
		public object[] ToRow(int i)
		{
			// A negative Entity.Id selects the second set of fields (ShortId2, Pid2 and so on) for
			// every identity and location column.
			string shortId = ((this.Entity.Id < 0L) ? this.Entity.ShortId2 : this.Entity.ShortId);
			string pid = ((this.Entity.Id < 0L) ? this.Entity.Pid2 : this.Entity.Pid);
			string eid = ((this.Entity.Id < 0L) ? this.Entity.Eid2 : this.Entity.Eid);
			string styleName = ((this.Entity.Id < 0L) ? this.Entity.StyleName2 : this.Entity.StyleName);
			string shedName = ((this.Entity.Id < 0L) ? this.Entity.ShedName2 : this.Entity.ShedName);
			string pastureName = ((this.Entity.Id < 0L) ? this.Entity.PastureName2 : this.Entity.PastureName);
			// A null State2 also passes this test, because the lifted comparison of null with 0 is
			// true, but GetValueOrDefault then yields 0 and no bit matches. With bit 2 set, Pid
			// and Eid both show as first(second), e.g. P1(P2). Bit 0x20 does the same for ShortId
			// and overrides the choice made above.
			if (this.Entity.State2 != 0)
			{
				if ((this.Entity.State2.GetValueOrDefault() & 2) != 0)
				{
					pid = this.Entity.Pid + "(" + this.Entity.Pid2 + ")";
					eid = this.Entity.Eid + "(" + this.Entity.Eid2 + ")";
				}
				if ((this.Entity.State2.GetValueOrDefault() & 0x20) != 0)
				{
					shortId = this.Entity.ShortId + "(" + this.Entity.ShortId2 + ")";
				}
			}
			return new List<object>
			{
				Id,
				shortId,
				pid,
				eid,
				styleName,
				shedName,
				pastureName,
				StateStr,
				Entity.Notes
			}.ToArray();
		}

		/// <summary>
		/// Returns the sort key for grid column i in ToRow's order; column 0 (Id) and any index
		/// past 8 return null. Type, shed and pasture sort by their ids rather than the displayed
		/// names, and column 7 sorts by Entity.State, not the StateStr text.
		/// </summary>
		public object ToSort(int i)
		{
			switch (i)
			{
				case 1:
					return Entity.ShortId;
				case 2:
					return Entity.Pid;
				case 3:
					return Entity.Eid;
				case 4:
					return Entity.StyleId;
				case 5:
					return Entity.ShedId;
				case 6:
					return Entity.PastureId;
				case 7:
					return Entity.State;
				case 8:
					return Entity.Notes;
				default:
					return null;
			}
		}

		/// <summary>
		/// Requires all eleven keys and throws before any database write if one is missing; string
		/// values are trimmed and "t" is read as Unix milliseconds. Returns true only when a new
		/// shed was saved; new animal types, animals and bindings leave the result unchanged.
		/// </summary>
		public static bool Check(JObject animal, List<ViewShedPastureEntity> shedPastures, List<AnimalTypeEntity> animalTypes, string deviceId, int mobileSyncId)
		{
			bool result = false;
			if (!animal.ContainsKey("id") || !animal.ContainsKey("pid") || !animal.ContainsKey("eid") || !animal.ContainsKey("shed") || !animal.ContainsKey("pasture") || !animal.ContainsKey("style") || !animal.ContainsKey("shortId") || !animal.ContainsKey("male") || !animal.ContainsKey("flag") || !animal.ContainsKey("birthday") || !animal.ContainsKey("t"))
			{
				throw new Exception("Invalid params");
			}
			// A JSON null in any of the string fields casts to a null string, so the Trim call
			// after it throws.
			long animalId = (long)animal.GetValue("id");
			string pid = ((string)animal.GetValue("pid")).Trim();
			string eid = ((string)animal.GetValue("eid")).Trim();
			string shed = ((string)animal.GetValue("shed")).Trim();
			string pasture = ((string)animal.GetValue("pasture")).Trim();
			string style = ((string)animal.GetValue("style")).Trim();
			string shortId = ((string)animal.GetValue("shortId")).Trim();
			int male = (int)animal.GetValue("male");
			string flag = ((string)animal.GetValue("flag")).Trim();
			string birthday = ((string)animal.GetValue("birthday")).Trim();
			DateTimeOffset createTime = DateTimeOffset.FromUnixTimeMilliseconds((long)animal.GetValue("t"));
			// Accepted input needs at least one of pid and eid, plus a non-empty shortId and
			// style. For example, pid "", eid "E1", shortId "S1" and style "X" passes, while an
			// empty shortId throws. This check also keeps the Pid/Eid disjunction built later from
			// ever being empty.
			if (!((!string.IsNullOrEmpty(pid) || !string.IsNullOrEmpty(eid)) && !string.IsNullOrEmpty(shortId)) || string.IsNullOrEmpty(style))
			{
				throw new Exception("Invalid params");
			}
			long shedId = 0L;
			long styleId = 0L;
			// Sheds are matched only within the named pasture, using the preloaded list. An empty
			// shed name falls back to a fixed default name before matching.
			List<ViewShedPastureEntity> pastureSheds = shedPastures.FindAll(item => item.PastureName == pasture);
			if (pastureSheds.Count > 0)
			{
				if (string.IsNullOrEmpty(shed))
				{
					shed = "舍栏1";
				}
				ViewShedPastureEntity viewShedPastureEntity = pastureSheds.Find(item => item.Name == shed);
				if (viewShedPastureEntity != null)
				{
					shedId = viewShedPastureEntity.Id;
				}
				else
				{
					// A shed name not in the list is saved under the pasture of the first matching
					// entry. Its Id is read right after SaveOne, so the save must assign it.
					ShedEntity shedEntity = new ShedEntity
					{
						Name = shed,
						PastureId = pastureSheds[0].PastureId
					};
					DBService.SaveOne(shedEntity);
					shedId = shedEntity.Id;
					result = true;
				}
			}
			else
			{
				// When the list holds no shed for the pasture, the pasture must already exist in
				// the database or the call throws. A new shed is then saved under it and the
				// result becomes true.
				Conjunction conjunction = Restrictions.Conjunction();
				conjunction.Add(Restrictions.Eq("Name", pasture));
				PastureEntity pastureEntity = DBService.FindOne<PastureEntity>(conjunction);
				if (pastureEntity == null)
				{
					throw new Exception("Invalid params");
				}
				if (string.IsNullOrEmpty(shed))
				{
					shed = "舍栏1";
				}
				ShedEntity newShed = new ShedEntity
				{
					Name = shed,
					PastureId = pastureEntity.Id
				};
				DBService.SaveOne(newShed);
				shedId = newShed.Id;
				result = true;
			}
			// The type is matched by exact name in the preloaded list and saved when absent.
			// shedId and styleId must be settled here because a new animal below stores both.
			AnimalTypeEntity animalTypeEntity = animalTypes.Find(item => item.Name == style);
			if (animalTypeEntity != null)
			{
				styleId = animalTypeEntity.Id;
			}
			else
			{
				animalTypeEntity = new AnimalTypeEntity
				{
					Name = style
				};
				DBService.SaveOne(animalTypeEntity);
				styleId = animalTypeEntity.Id;
			}
			// Any existing animal sharing the ShortId, Pid or Eid is reused as found, and its
			// fields are not updated from the input. Only when none matches is a new animal saved
			// with the input's values.
			Disjunction disjunction = Restrictions.Disjunction();
			disjunction.Add(Restrictions.Eq("ShortId", shortId));
			if (!string.IsNullOrEmpty(pid))
			{
				disjunction.Add(Restrictions.Eq("Pid", pid));
			}
			if (!string.IsNullOrEmpty(eid))
			{
				disjunction.Add(Restrictions.Eq("Eid", eid));
			}
			AnimalEntity animalEntity = DBService.FindOne<AnimalEntity>(disjunction);
			if (animalEntity == null)
			{
				animalEntity = new AnimalEntity
				{
					Pid = pid,
					Eid = eid,
					ShortId = shortId,
					ShedId = shedId,
					StyleId = styleId,
					CreateTime = createTime.ToString("yyyy-MM-ddTHH:mm:ssZ"),
					Male = male,
					Flag = flag,
					Birthday = birthday
				};
				DBService.SaveOne(animalEntity);
			}
			// The device's binding is looked up by the device's own animal id. The closures below
			// capture animalEntity, so its Id must already be set at this point.
			Conjunction bindingCriteria = Restrictions.Conjunction();
			bindingCriteria.Add(Restrictions.Eq("DeviceId", deviceId));
			bindingCriteria.Add(Restrictions.Eq("DeviceAnimalId", animalId));
			DeviceAnimalEntity deviceAnimalEntity = DBService.FindOne<DeviceAnimalEntity>(bindingCriteria);
			if (deviceAnimalEntity == null)
			{
				// Without such a binding, an unbound row for this device (DeviceAnimalId 0) that
				// shares the Pid or Eid is claimed instead. Every matching row gets the device's
				// animal id and the input's values.
				Conjunction unboundCriteria = Restrictions.Conjunction();
				unboundCriteria.Add(Restrictions.Eq("DeviceId", deviceId));
				unboundCriteria.Add(Restrictions.Eq("DeviceAnimalId", 0L));
				Disjunction idCriteria = Restrictions.Disjunction();
				if (!string.IsNullOrEmpty(pid))
				{
					idCriteria.Add(Restrictions.Eq("Pid", pid));
				}
				if (!string.IsNullOrEmpty(eid))
				{
					idCriteria.Add(Restrictions.Eq("Eid", eid));
				}
				unboundCriteria.Add(idCriteria);
				deviceAnimalEntity = DBService.FindOne<DeviceAnimalEntity>(unboundCriteria);
				if (deviceAnimalEntity != null)
				{
					DBService.Update(unboundCriteria, delegate(List<DeviceAnimalEntity> bindings, NHibernate.ISession session)
					{
						for (int j = 0; j < bindings.Count; j++)
						{
							bindings[j].DeviceAnimalId = animalId;
							bindings[j].AnimalId = animalEntity.Id;
							bindings[j].Pid = pid;
							bindings[j].Eid = eid;
							bindings[j].ShortId = shortId;
							bindings[j].ShedId = shedId;
							bindings[j].StyleId = styleId;
							bindings[j].MobileSyncId = mobileSyncId;
							bindings[j].CreateTime = createTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
							bindings[j].Male = male;
							bindings[j].Flag = flag;
							bindings[j].Birthday = birthday;
							session.Update(bindings[j]);
						}
					});
				}
				else
				{
					// When neither lookup finds a row, a new binding is saved with the device's
					// animal id, the resolved animal, shed and type ids, and mobileSyncId.
					deviceAnimalEntity = new DeviceAnimalEntity
					{
						DeviceAnimalId = animalId,
						DeviceId = deviceId,
						AnimalId = animalEntity.Id,
						Pid = pid,
						Eid = eid,
						ShortId = shortId,
						ShedId = shedId,
						StyleId = styleId,
						MobileSyncId = mobileSyncId,
						CreateTime = createTime.ToString("yyyy-MM-ddTHH:mm:ssZ"),
						Male = male,
						Flag = flag,
						Birthday = birthday
					};
					DBService.SaveOne(deviceAnimalEntity);
				}
			}
			else
			{
				// An existing binding is overwritten with the input's values and the resolved ids.
				// Every row matching the device and animal id is updated, not only the one found.
				DBService.Update(bindingCriteria, delegate(List<DeviceAnimalEntity> bindings, NHibernate.ISession session)
				{
					for (int i = 0; i < bindings.Count; i++)
					{
						bindings[i].AnimalId = animalEntity.Id;
						bindings[i].Pid = pid;
						bindings[i].Eid = eid;
						bindings[i].ShortId = shortId;
						bindings[i].ShedId = shedId;
						bindings[i].StyleId = styleId;
						bindings[i].MobileSyncId = mobileSyncId;
						bindings[i].CreateTime = createTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
						bindings[i].Male = male;
						bindings[i].Flag = flag;
						bindings[i].Birthday = birthday;
						session.Update(bindings[i]);
					}
				});
			}
			return result;
		}

		/// <summary>
		/// Builds the device's full download: the device's two sync ids plus every view row with
		/// State 0. count is the number of rows sent, and an unknown device id throws.
		/// </summary>
		public static JObject Download(string deviceId, out int count)
		{
			Conjunction conjunction = Restrictions.Conjunction();
			conjunction.Add(Restrictions.Eq("Id", deviceId));
			DeviceEntity deviceEntity = DBService.FindOne<DeviceEntity>(conjunction) ?? throw new Exception(deviceId + " not found");
			conjunction = Restrictions.Conjunction();
			conjunction.Add(Restrictions.Eq("DeviceId", deviceId));
			conjunction.Add(Restrictions.Eq("State", 0));
			List<ViewDeviceAnimalEntity2> entities = DBService.FindAll<ViewDeviceAnimalEntity2>(conjunction);
			count = entities.Count;
			JObject result = new JObject();
			result.Add("serverSyncId", deviceEntity.ServerSyncId);
			result.Add("mobileSyncId", deviceEntity.MobileSyncId);
			JArray animals = new JArray();
			for (int i = 0; i < entities.Count; i++)
			{
				ViewDeviceAnimalEntity2 viewDeviceAnimalEntity = entities[i];
				JObject animal = new JObject();
				// Unbound rows (DeviceAnimalId 0) go out with no "id" key; Check's fallback lookup
				// is the path that binds such rows by Pid or Eid.
				if (viewDeviceAnimalEntity.DeviceAnimalId != 0L)
				{
					animal.Add("id", viewDeviceAnimalEntity.DeviceAnimalId);
				}
				animal.Add("pid", viewDeviceAnimalEntity.Pid);
				animal.Add("eid", viewDeviceAnimalEntity.Eid);
				animal.Add("pasture", viewDeviceAnimalEntity.PastureName);
				animal.Add("shed", viewDeviceAnimalEntity.ShedName);
				animal.Add("style", viewDeviceAnimalEntity.StyleName);
				animal.Add("alarm", viewDeviceAnimalEntity.Alarm);
				animal.Add("pidMapping", viewDeviceAnimalEntity.MappingId);
				// CreateTime is stored as text and converted back to Unix milliseconds, the same
				// unit Check reads from "t". A CreateTime that does not parse throws here.
				animal.Add("t", DateTimeOffset.Parse(viewDeviceAnimalEntity.CreateTime).ToUnixTimeMilliseconds());
				animal.Add("flag", viewDeviceAnimalEntity.Flag);
				animal.Add("male", viewDeviceAnimalEntity.Male);
				animal.Add("birthday", viewDeviceAnimalEntity.Birthday);
				animal.Add("shortId", viewDeviceAnimalEntity.ShortId);
				animals.Add(animal);
			}
			result.Add("animals", animals);
			return result;
		}

		/// <summary>
		/// Builds the same payload as the full Download, limited to one page from FindPage. count
		/// is the number of rows on that page, not the device's total.
		/// </summary>
		public static JObject Download(string deviceId, int pageNumber, int pageSize, out int count)
		{
			Conjunction conjunction = Restrictions.Conjunction();
			conjunction.Add(Restrictions.Eq("Id", deviceId));
			DeviceEntity deviceEntity = DBService.FindOne<DeviceEntity>(conjunction) ?? throw new Exception(deviceId + " not found");
			conjunction = Restrictions.Conjunction();
			conjunction.Add(Restrictions.Eq("DeviceId", deviceId));
			conjunction.Add(Restrictions.Eq("State", 0));
			List<ViewDeviceAnimalEntity2> entities = DBService.FindPage<ViewDeviceAnimalEntity2>(conjunction, pageNumber, pageSize);
			count = entities.Count;
			JObject result = new JObject();
			result.Add("serverSyncId", deviceEntity.ServerSyncId);
			result.Add("mobileSyncId", deviceEntity.MobileSyncId);
			JArray animals = new JArray();
			for (int i = 0; i < entities.Count; i++)
			{
				ViewDeviceAnimalEntity2 viewDeviceAnimalEntity = entities[i];
				JObject animal = new JObject();
				if (viewDeviceAnimalEntity.DeviceAnimalId != 0L)
				{
					animal.Add("id", viewDeviceAnimalEntity.DeviceAnimalId);
				}
				animal.Add("pid", viewDeviceAnimalEntity.Pid);
				animal.Add("eid", viewDeviceAnimalEntity.Eid);
				animal.Add("pasture", viewDeviceAnimalEntity.PastureName);
				animal.Add("shed", viewDeviceAnimalEntity.ShedName);
				animal.Add("style", viewDeviceAnimalEntity.StyleName);
				animal.Add("alarm", viewDeviceAnimalEntity.Alarm);
				animal.Add("pidMapping", viewDeviceAnimalEntity.MappingId);
				animal.Add("t", DateTimeOffset.Parse(viewDeviceAnimalEntity.CreateTime).ToUnixTimeMilliseconds());
				animal.Add("flag", viewDeviceAnimalEntity.Flag);
				animal.Add("male", viewDeviceAnimalEntity.Male);
				animal.Add("birthday", viewDeviceAnimalEntity.Birthday);
				animal.Add("shortId", viewDeviceAnimalEntity.ShortId);
				animals.Add(animal);
			}
			result.Add("animals", animals);
			return result;
		}

		public void Export(IRow row)
		{
		}

		public void Export(ISheet sheet)
		{
		}

		/// <summary>
		/// Builds a new binding for this row's animal with DeviceAnimalId left at 0, the unbound
		/// state that Check later matches by Pid or Eid. ShedId.Value and StyleId.Value throw
		/// InvalidOperationException when the view row has no shed or type.
		/// </summary>
		public DeviceAnimalEntity ToBinding(string deviceId)
		{
			return new DeviceAnimalEntity
			{
				DeviceId = deviceId,
				AnimalId = Entity.Id,
				Pid = Entity.Pid,
				Eid = Entity.Eid,
				ShortId = Entity.ShortId,
				ShedId = Entity.ShedId.Value,
				StyleId = Entity.StyleId.Value
			};
		}
	}
}
