/*
 * A shild panel for requests: each shild, named name_type, keeps its RequestItem and a type label
 * from App.text, and selected shilds come back as REQshild.
 */
using UnityEngine;
using System.Collections.Generic;

public class REQpanel : ShildPanel {

	public void AddShild(RequestItem item, bool selected) {
		REQshild shild = (REQshild)addShild(item.name + "_" + item.type, item.uid, item.name, selected);
		shild.item = item;
		shild.typeLabel.text = App.text(item.type);
	}

	public List<REQshild> GetSelectedItems() {
		return shilds.FindAll(x => x.isSelected).ConvertAll(x => (REQshild)x);
	}
}
