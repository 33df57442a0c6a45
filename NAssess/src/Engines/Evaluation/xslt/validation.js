// Client validation of an NAssess evaluation page: the text field of a numeric question must
// hold a number within one of its codebook ranges (data-ranges: "min,max,minExclusive,maxExclusive"
// a range, each bound optional). The page's CustomValidator calls dotNetSubmit before posting;
// a refused field is focused and its question (the field's title) is shown.
function nassessIsRefused(field) {
	var ranges = field.getAttribute("data-ranges");
	var value = field.value.replace(/^\s+|\s+$/g, "");
	if (ranges == null || value == "") return false;
	if (isNaN(value)) return true;
	ranges = ranges.replace(/^\s+|\s+$/g, "");
	if (ranges == "") return false;
	ranges = ranges.split(/\s+/);
	value = parseFloat(value);
	for (var i = 0; i < ranges.length; i++) {
		var b = ranges[i].split(",");
		if ((b[0] == "" || value >= b[0]) && (b[1] == "" || value <= b[1]) &&
			(b[2] == "" || value > b[2]) && (b[3] == "" || value < b[3])) return false;
	}
	return true;
}

function dotNetSubmit(source, args) {
	var fields = document.getElementsByTagName("input");
	for (var i = 0; i < fields.length; i++) {
		if (nassessIsRefused(fields[i])) {
			alert(fields[i].title);
			fields[i].focus();
			args.IsValid = false;
			return;
		}
	}
	args.IsValid = true;
}
