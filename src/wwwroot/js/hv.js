// The main page: the VM table from api/Vm, its command buttons, refresh of changing rows and the details panel.
var commands = { Start: 'Start', Shutdown: 'Shutdown', Reset: 'Reset', TurnOff: 'Turn off', Pause: 'Pause', Save: 'Save' };
var rows = {};

function post(action, body) {
    return fetch('/api/Vm/' + action, { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(body) });
}

function render(vm) {
    var row = rows[vm.name];
    if (!row) {
        row = rows[vm.name] = document.querySelector('#vms tbody').insertRow();
        for (var i = 0; i < 6; i++) row.insertCell();
        row.cells[0].onclick = function () { details(vm.name); };
        Object.keys(commands).forEach(function (command) {
            var button = document.createElement('button');
            button.textContent = commands[command];
            button.onclick = function () { post(command, { VmName: vm.name }).then(function () { update([vm.name]); }); };
            row.cells[5].appendChild(button);
        });
    }
    [vm.name, vm.state, vm.cpuUsage, vm.memoryAssigned, vm.uptime].forEach(function (text, i) { row.cells[i].textContent = text || ''; });
}

// Rows whose state changed under a minute ago are refreshed until NeedUpdate turns false.
function update(names) {
    post('UpdateVms', { VmNames: names }).then(function (r) { return r.json(); }).then(function (vms) {
        vms.forEach(render);
        var changing = vms.filter(function (vm) { return vm.needUpdate; }).map(function (vm) { return vm.name; });
        if (changing.length) setTimeout(update, 2000, changing);
    });
}

function details(name) {
    post('GetVmDetails', { VmName: name }).then(function (r) { return r.status == 200 ? r.json() : null; }).then(function (d) {
        document.getElementById('details').hidden = !d;
        if (!d) return;
        document.getElementById('detailsName').textContent = name;
        document.getElementById('thumbnail').src = d.tumbImg ? 'data:image/png;base64,' + d.tumbImg : '';
        var list = document.getElementById('detailsList');
        list.textContent = '';
        [['Id', d.vmId], ['Created', d.created], ['Last change', d.lastChange], ['Notes', d.notes], ['Generation', d.generation],
            ['Guest OS', d.osVersion], ['Integration services', d.intSvcState], ['Heartbeat', d.heartbeat], ['CPUs', d.numberOfCpus]]
            .forEach(function (item) {
                list.appendChild(document.createElement('dt')).textContent = item[0];
                list.appendChild(document.createElement('dd')).textContent = item[1] || '';
            });
    });
}

fetch('/api/Vm/GetVms').then(function (r) {
    if (r.ok) return r.json().then(function (vms) { vms.forEach(render); });
    document.getElementById('vms').hidden = true;
    return r.text().then(function (text) { document.getElementById('error').textContent = text; });
});
